/*
 * Drives the panel control that marks the selected shape as draggable. Checking or unchecking the
 * box broadcasts an Add or Remove DraggableMetadataMessage on Token. When Set mirrors the shape's
 * existing state, CalledOnMessageReceived is raised so that change is not broadcast back. Set also
 * refreshes the enabled state, the draggable object count and the warnings from each incoming
 * DraggableObjectInfo.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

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
    public class DraggableObjectsControlViewModel : ViewModelBase
    {
        public string Token { get; internal set; }

        private int _count;
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }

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

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                // The broadcast happens before PropertyChanged, and it is skipped while
                // CalledOnMessageReceived is true. That stops an incoming state from echoing back
                // as an Add or Remove request.
                if (!CalledOnMessageReceived)
                    MessengerHelper.BroadcastMessage<DraggableMetadataMessage>(new DraggableMetadataMessage()
                    {
                        Action = _isChecked ? DraggableMetadataAction.Add : DraggableMetadataAction.Revert
                    }, Token);
                RaisePropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Raises no PropertyChanged, so a binding will not see changes. Only Set reads it, to
        /// decide on the count warning.
        /// </summary>
        private bool _isBasic;
        public bool IsBasic
        {
            get => _isBasic;
            set => _isBasic = value;
        }

        private bool _showWarning;
        public bool ShowWarning
        {
            get => _showWarning;
            set
            {
                _showWarning = value;
                RaisePropertyChanged(() => ShowWarning);
            }
        }
        private bool _showAnimationWarning;
        public bool ShowAnimationWarning
        {
            get => _showAnimationWarning;
            set
            {
                _showAnimationWarning = value;
                RaisePropertyChanged(() => ShowAnimationWarning);
            }
        }

        public bool CalledOnMessageReceived { get; internal set; }

        /// <summary>
        /// Counts the calls to Set, so a delayed update can tell that a later shape has been set.
        /// </summary>
        private int _setCount;

        public DraggableObjectsControlViewModel()
        {
            IsEnabled = false;
            ShowWarning = false;
            ShowAnimationWarning = false;
            Count = 0;
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand, which broadcasts
        /// ShowDragableObjectsMessage on Token.
        /// </summary>
        public ICommand ShowDragableObjectsCommand => new RelayCommand(() =>
        {
            Calvodor2.Logging.LogService.LogInfo("Clicked \"Show Draggable Objects\" button from Taskpane", true);
            MessengerHelper.BroadcastMessage<ShowDragableObjectsMessage>(new ShowDragableObjectsMessage(), Token);
        });

        /// <summary>
        /// Both warnings are cleared first, so each call shows only the warnings that apply to the
        /// new info. The count warning needs more than three objects and a basic user. For example,
        /// a count of 4 with IsBasic shows it, while 3 does not.
        /// </summary>
        internal async Task Set(DraggableObjectInfo draggableMetadata)
        {
            var setNumber = ++_setCount;
            ShowWarning = false;
            ShowAnimationWarning = false;
            IsEnabled = draggableMetadata.IsShapeSelected;
            Count = draggableMetadata.DraggableObjectCount;
            if (Count > 3 && IsBasic)
            {
                ShowWarning = true;
            }
            // Raised before IsChecked is assigned so the setter mirrors the shape's metadata
            // without broadcasting.
            CalledOnMessageReceived = true;
            IsChecked = draggableMetadata.IsShapeHasMetadata;
            if (IsChecked && draggableMetadata.IsShapeHasAnimation)
            {
                //Edge Case: Draggable object is set with animation, add metadata then set draggable object info by default, which re-selects the shape thus the next draggable object info broadcast
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                // The dispatcher is captured before the delay so the updates below run on the
                // thread that called Set. For the 500 ms, unless a later Set clears it, the flag
                // stays true, so any IsChecked change in that window is not broadcast either.
                await Task.Delay(500);
                await dispatcher.InvokeAsync(() =>
                {
                    // A shape set since then has its own state, which this update must not change.
                    if (setNumber != _setCount)
                    {
                        return;
                    }
                    // The box is unchecked while CalledOnMessageReceived is still true, so no
                    // Remove message is sent. The flag is cleared only afterwards.
                    // ShowAnimationWarning is always true on this path.
                    ShowAnimationWarning = draggableMetadata.IsShapeHasAnimation;
                    IsChecked = false;
                    CalledOnMessageReceived = false;
                });
            }
            else
            {
                CalledOnMessageReceived = false;
            }
        }
    }
}
