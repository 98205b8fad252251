/*
 * Binds the image-upload activity's editor flags (multiple submissions, hidden names, required
 * caption) to the ImageUploadActivity held in ActivityBase. Each setter writes through to the
 * model and, unless IsRefresh is set, logs the checkbox change and calls NotifyActivityChanged.
 * Refresh copies the model back into the properties with IsRefresh on, so that loading produces no
 * logs or notifications.
 */
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    internal class ImageUploadUserControlViewModel : ActivityBaseViewModel
    {
        private bool _allowMultipleSubmissions = false;
        private bool _hideParticipantNames = false;
        private bool _hasCaption;

        public bool AllowMultipleSubmissions
        {
            get => _allowMultipleSubmissions;
            set
            {
                _allowMultipleSubmissions = value;
                ((ImageUploadActivity)ActivityBase).IsMultipleSubmissionsAllowed = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"{((AllowMultipleSubmissions) ? "Checked" : "Unchecked")} \"Allow multiple submissions\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }
                    
                RaisePropertyChanged(() => AllowMultipleSubmissions);
            }
        }
  
        public bool HideParticipantNames
        {
            get => _hideParticipantNames;
            set
            {
                _hideParticipantNames = value;
                ((ImageUploadActivity)ActivityBase).IsNamesHidden = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"{((HideParticipantNames) ? "Checked" : "Unchecked")} \"Hide participant names\"");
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
                ((ImageUploadActivity)ActivityBase).IsCaptionRequired = value;
                if (!IsRefresh)
                {
                    LogService.LogInfo($"{((HasCaption) ? "Checked" : "Unchecked")} \"Require caption\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.UpdateActivity);
                }

                RaisePropertyChanged(() => HasCaption);
            }
        }


        /// <summary>
        /// The setters cast ActivityBase to ImageUploadActivity, so the given activity must wrap
        /// one.
        /// </summary>
        public ImageUploadUserControlViewModel(Activity activity)
        {
            ActivityBase = activity.ActivityBase;
            Activity = activity;
        }

        internal void Refresh()
        {
            // Stops the setters from logging and notifying while model values are copied in.
            IsRefresh = true;
            var activity = (ImageUploadActivity)ActivityBase;
            HideParticipantNames = activity.IsNamesHidden;
            HasCaption = activity.IsCaptionRequired;
            AllowMultipleSubmissions = activity.IsMultipleSubmissionsAllowed;
            StartWithSlide = activity.StartWithSlide;
            CanMinimizeWindow = activity.CanMinimize;

            CanCountDown = activity.CanCountDown;
            // The countdown is shown in minutes only when it is a whole number of minutes, so 180
            // seconds becomes 3 minutes and 75 seconds stays as 75 seconds.
            if (CanCountDown)
            {
                var time = activity.CountDown;
                if (time < 60)
                {
                    TimeSelectedIndex = 0;
                }
                else
                {
                    TimeSelectedIndex = (time % 60 == 0) ? 1 : 0;
                }

                CountDownTime = TimeSelectedIndex == 0 ? time : time / 60;
            }

            // Later user edits log and notify again.
            IsRefresh = false;
        }
    }
}
