/*
 * Backs the short-answer settings panel. The toggles write straight into the ShortAnswerActivity,
 * then log and notify unless Refresh is running. Grading instructions are kept only in the view
 * model until the save command copies them to the activity, and that command is enabled only while
 * the text is non-empty.
 */
namespace CalvoDor2.Controls.ViewModel.Activities {
    using CalvoDor2.Core.DTO.Activities;
    using CalvoDor2.Core.Helpers;
    using CalvoDor2.Core.Model;
    using CalvoDor2.Core.Services.Interfaces;
    using Calvodor2.Logging;
    using GalaSoft.MvvmLight.Ioc;

    internal class ShortAnswerUserControlViewModel : ActivityBaseViewModel {

        bool _allowMultipleSubmissions;
        
        bool _hideParticipantNames;

        string _gradingInstructions;

        bool _hasCorrectAnswer;

        public bool AllowMultipleSubmissions {
            get => _allowMultipleSubmissions;
            set {
                _allowMultipleSubmissions = value;
                ((ShortAnswerActivity) ActivityBase).IsMultipleSubmissionsAllowed = value;
                if (IsRefresh != true) {
                    LogService.LogInfo($"{(AllowMultipleSubmissions ? "Checked": "Unchecked")} \"Allow multiple submissions\"", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI);
                }
                this.RaisePropertyChanged(() => this.AllowMultipleSubmissions);
            }
        }

        public bool HideParticipantNames {
            get => _hideParticipantNames;
            set {
                _hideParticipantNames = value;
                ((ShortAnswerActivity) ActivityBase).IsNamesHidden = value;
                if (IsRefresh != true) {
                    LogService.LogInfo($"{(HideParticipantNames ? "Checked": "Unchecked")} \"Hide participant names\"", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI);
                }
                this.RaisePropertyChanged(() => this.HideParticipantNames);
            }
        }

        public string GradingInstructions {
            get => _gradingInstructions;
            set {
                // Typing does not touch the activity; only ExecuteSaveCommand stores the text.
                // Raising CanExecuteChanged re-evaluates CanSave after each edit.
                _gradingInstructions = value;
                this.SaveCommand.RaiseCanExecuteChanged();
                this.RaisePropertyChanged(() => this.GradingInstructions);
            }
        }

        bool _isCorrectAnswerOn;
        public bool HasCorrectAnswer {
            get => _hasCorrectAnswer;
            set {
                _hasCorrectAnswer = value;
                // Turning the answer off clears the instructions on both the activity and the view
                // model, which also disables Save.
                if (value == false) {
                    ((ShortAnswerActivity) ActivityBase).GradingInstructions = null;
                    this.GradingInstructions = null;
                }
                if (IsRefresh != true) {
                    LogService.LogInfo($"{(HasCorrectAnswer ? "Checked" : "Unchecked")} \"Has correct answer\"", true);
                    this.Activity.NotifyActivityChanged(ActivityUpdateAction.UI);
                }
                this.RaisePropertyChanged(() => this.HasCorrectAnswer);
            }
        }

        /// <summary>
        /// Only reset to false by Refresh; it is not written to the activity.
        /// </summary>
        public bool IsCorrectAnswerOn {
            get => _isCorrectAnswerOn;
            set {
                _isCorrectAnswerOn = value;
                this.RaisePropertyChanged(() => this.IsCorrectAnswerOn);
            }
        }

        public ShortAnswerUserControlViewModel(Activity activity) {
            this.ActivityBase = activity.ActivityBase;
            this.Activity = activity;
            
            // Save runs ExecuteSaveCommand and is enabled only while CanSave reports non-empty
            // grading instructions.
            this.SaveCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.ExecuteSaveCommand, this.CanSave);
        }

        internal void Refresh() {
            this.IsRefresh = true;
            var saActivity = (ShortAnswerActivity)ActivityBase;
            var configService = SimpleIoc.Default.GetInstance<IConfigService>();

            this.HideParticipantNames = saActivity.IsNamesHidden;
            this.AllowMultipleSubmissions = saActivity.IsMultipleSubmissionsAllowed;
            this.IsCorrectAnswerOn = false;
            // HasCorrectAnswer is switched on only when instructions are stored; when none are, it
            // keeps whatever value it already had.
            if (!string.IsNullOrEmpty(saActivity.GradingInstructions)) {
                this.HasCorrectAnswer = true;
                this.GradingInstructions = saActivity.GradingInstructions;
            }
            this.StartWithSlide = saActivity.StartWithSlide;
            this.CanMinimizeWindow = saActivity.CanMinimize;

            this.CanCountDown = saActivity.CanCountDown;
            if (this.CanCountDown) {
                var countDown = saActivity.CountDown;
                // Counts of at least 60 that divide evenly by 60 take index 1 and are shown
                // divided by 60, for example 180 gives 3. Any other count, such as 75, takes index
                // 0 and is shown unchanged.
                this.TimeSelectedIndex = countDown < 60 ? 0 : (countDown % 60 == 0 ? 1 : 0);
                this.CountDownTime = this.TimeSelectedIndex == 0 ? countDown : countDown / 60;
            }

            this.IsRefresh = false;
        }

        public GalaSoft.MvvmLight.Command.RelayCommand SaveCommand { get; private set; }
        public bool CanSave() {
            return !string.IsNullOrEmpty(GradingInstructions);
        }

        public void ExecuteSaveCommand() {
            var sActivity = (ShortAnswerActivity) ActivityBase;
            sActivity.GradingInstructions = GradingInstructions;
            // Notifies the stored instructions as a correct-answer change, which the toggles above
            // do not use.
            Activity.NotifyActivityChanged(changedProperty: ChangedProperty.CorrectAnswer);
        }
    }
}
