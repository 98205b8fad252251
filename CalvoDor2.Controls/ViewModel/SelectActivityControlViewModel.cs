/*
 * Turns activity buttons in the panel into InsertActivityMessage broadcasts on Token. Each message
 * carries the activity type that came in as the button's command parameter.
 */
using CalvoDor2.Controls.Enums;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CalvoDor2.Controls.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class SelectActivityControlViewModel : ViewModelBase
    {
        public RelayCommand<object> ActivityCommand
        {
            get;
            private set;
        }
        public string Token { get; internal set; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public SelectActivityControlViewModel()
        {
            ActivityCommand = new RelayCommand<object>(ExecuteActivityCommand);
        }

        /// <summary>
        /// The parameter is unboxed to ActivityType for the log line and again for the message. A
        /// null or unrelated parameter throws at the log line, before anything is broadcast.
        /// </summary>
        public void ExecuteActivityCommand(object activityType)
        {
            Calvodor2.Logging.LogService.LogInfo($"Clicked \"{(ActivityType)activityType}\" from taskpane", true);
            MessengerHelper.BroadcastMessage<InsertActivityMessage>(new InsertActivityMessage()
            {
                Type = (ActivityType)activityType
            }, Token);
        }
    }
}
