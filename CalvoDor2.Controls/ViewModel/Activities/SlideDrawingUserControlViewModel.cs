/*
 * Backs the slide-drawing settings panel. It exposes a single participant-names toggle written
 * into the SlideDrawingActivity, and Refresh loads the shared window and countdown settings from
 * it without logging or notifying.
 */
namespace CalvoDor2.Controls.ViewModel.Activities
{
    using CalvoDor2.Core.DTO.Activities;
    using CalvoDor2.Core.Model;
    using Calvodor2.Logging;

    internal class SlideDrawingUserControlViewModel : ActivityBaseViewModel
    {
        bool _hideParticipantNames;
        public bool HideParticipantNames
        {
            get => _hideParticipantNames;
            set
            {
                _hideParticipantNames = value;
                ((SlideDrawingActivity)ActivityBase).IsNamesHidden = value;
                // Logging and notification are skipped while Refresh runs, so reloading does not
                // count as a user change.
                if (IsRefresh != true)
                {
                    LogService.LogInfo($"{(HideParticipantNames ? "Checked" : "Unchecked")} \"Hide participant names\"", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI);
                }
                this.RaisePropertyChanged(() => this.HideParticipantNames);
            }
        }

        public SlideDrawingUserControlViewModel(Activity activity)
        {
            ActivityBase = activity.ActivityBase;
            Activity = activity;
        }

        internal void Refresh()
        {
            this.IsRefresh = true;
            var sdActivity = (SlideDrawingActivity)ActivityBase;
            this.HideParticipantNames = sdActivity.IsNamesHidden;
            this.StartWithSlide = sdActivity.StartWithSlide;
            CanMinimizeWindow = sdActivity.CanMinimize;
            this.CanCountDown = sdActivity.CanCountDown;
            if (CanCountDown)
            {
                var countDown = sdActivity.CountDown;
                // Whole multiples of 60, from 60 up, take index 1 and are shown divided by 60, for
                // example 120 gives 2. Other values, such as 50 or 90, take index 0 and are shown
                // unchanged.
                TimeSelectedIndex = countDown < 60 ? 0 : (countDown % 60 == 0 ? 1 : 0);
                CountDownTime = TimeSelectedIndex == 0 ? countDown : countDown / 60;
            }
            this.IsRefresh = false;
        }
    }
}
