/*
 * Backs the settings panel of an audio-record activity, writing the hide-names choice straight
 * into the underlying AudioRecordActivity. Refresh copies the stored settings into the view
 * properties while IsRefresh is true, so the HideParticipantNames setter skips its logging and the
 * Refresh notification for changes it did not make.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Calvodor2.Logging;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    public class AudioRecordUserControlViewModel : ActivityBaseViewModel
    {
        #region ViewModel Properties

        private bool _hideParticipantNames;
        public bool HideParticipantNames
        {
            get => _hideParticipantNames;
            set
            {
                _hideParticipantNames = value;
                // The cast requires ActivityBase to be an AudioRecordActivity.
                var audioRecordActivity = (AudioRecordActivity)ActivityBase;
                audioRecordActivity.IsNamesHidden = value;
                // Only changes made by the user are logged and reported to the activity; changes
                // made while Refresh loads the settings are not.
                if (!IsRefresh)
                {
                    LogService.LogInfo((HideParticipantNames ? "Checked" : "Unchecked") + " \"Hide participant names\"");
                    Activity.NotifyActivityChanged(ActivityUpdateAction.Refresh);
                }

                RaisePropertyChanged(() => HideParticipantNames);
            }
        }

        #endregion

        public AudioRecordUserControlViewModel(Core.Model.Activity activity)
        {
            ActivityBase = activity.ActivityBase;
            Activity = activity;
        }

        internal void Refresh()
        {
            IsRefresh = true;
            var activity = (AudioRecordActivity)ActivityBase;
            HideParticipantNames = activity.IsNamesHidden;
            StartWithSlide = activity.StartWithSlide;
            CanMinimizeWindow = activity.CanMinimize;
            CanCountDown = activity.CanCountDown;


            // The stored countdown is in seconds. A whole number of minutes of at least 60 selects
            // unit 1 and shows minutes; anything else shows seconds. For example, 120 gives index
            // 1 and 2, 90 gives index 0 and 90, and 45 gives index 0 and 45.
            if (CanCountDown)
            {
                var timeInSecs = activity.CountDown;
                if (timeInSecs < 60)
                {
                    TimeSelectedIndex = 0;
                }
                else
                {
                    TimeSelectedIndex = timeInSecs % 60 == 0 ? 1 : 0;
                }

                CountDownTime = TimeSelectedIndex == 0 ? timeInSecs : timeInSecs / 60;
            }

            IsRefresh = false;
        }
    }
}
