/*
 * Binds the word-cloud activity's editor setting (how many words each participant may submit) to
 * the WordCloudActivity held in ActivityBase. The setter writes through to the model and, unless
 * IsRefresh is set, logs the change and calls NotifyActivityChanged. Refresh copies the model back
 * into the properties with IsRefresh on, so that loading produces no logs or notifications.
 */
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    internal class WordCloudUserControlViewModel : ActivityBaseViewModel
    {
        private int _numOfSubmissionsAllowed;

        public int NumOfSubmissionsAllowed
        {
            get => _numOfSubmissionsAllowed;
            set
            {
                _numOfSubmissionsAllowed = value;
                ((WordCloudActivity)ActivityBase).NumOfSubmissionsAllowed = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"Selected number of submissions allowed: {NumOfSubmissionsAllowed}");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => NumOfSubmissionsAllowed);
            }
        }

        /// <summary>
        /// The setter casts ActivityBase to WordCloudActivity, so the given activity must wrap one.
        /// </summary>
        public WordCloudUserControlViewModel(Activity activity)
        {
            ActivityBase = activity.ActivityBase;
            Activity = activity;
        }

        internal void Refresh()
        {
            IsRefresh = true;
            var activity = (WordCloudActivity)ActivityBase;
            NumOfSubmissionsAllowed = activity.NumOfSubmissionsAllowed;
            StartWithSlide = activity.StartWithSlide;
            CanMinimizeWindow = activity.CanMinimize;

            CanCountDown = activity.CanCountDown;
            // A whole number of minutes is shown in minutes, anything else in seconds.
            if (CanCountDown)
            {
                var time = activity.CountDown;
                TimeSelectedIndex = time < 60 ? 0 : (time % 60 == 0 ? 1 : 0);
                CountDownTime = TimeSelectedIndex == 0 ? time : time / 60;
            }

            IsRefresh = false;
        }
    }
}
