/*
 * Binds the video-upload activity's editor flags (hidden names, required caption) to the
 * VideoRecordActivity held in ActivityBase. Each setter writes through to the model and, unless
 * IsRefresh is set, logs the checkbox change and calls NotifyActivityChanged. Refresh copies the
 * model back into the properties with IsRefresh on, so that loading produces no logs or
 * notifications.
 */
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    internal class VideoRecordUserControlViewModel : ActivityBaseViewModel
    {
        private bool _hideParticipantNames;
        private bool _hasCaption;

        public bool HideParticipantNames
        {
            get => _hideParticipantNames;
            set
            {
                _hideParticipantNames = value;
                ((VideoRecordActivity)ActivityBase).IsNamesHidden = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"{(HideParticipantNames ? "Checked" : "Unchecked")} \"Hide participant names\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => HideParticipantNames);
            }
        }

        /// <summary>
        /// Bound to the model's IsCaptionRequired flag.
        /// </summary>
        public bool HasCaption
        {
            get => _hasCaption;
            set
            {
                _hasCaption = value;
                ((VideoRecordActivity)ActivityBase).IsCaptionRequired = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"{(HasCaption ? "Checked" : "Unchecked")} \"Require caption\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => HasCaption);
            }
        }

        /// <summary>
        /// The setters cast ActivityBase to VideoRecordActivity, so the given activity must wrap
        /// one.
        /// </summary>
        public VideoRecordUserControlViewModel(Activity activity)
        {
            ActivityBase = activity.ActivityBase;
            Activity = activity;
        }

        internal void Refresh()
        {
            IsRefresh = true;
            var activity = (VideoRecordActivity)ActivityBase;
            HideParticipantNames = activity.IsNamesHidden;
            HasCaption = activity.IsCaptionRequired;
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
