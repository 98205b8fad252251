/*
 * Holds the bindable state of the activity side panel: which activity option control is shown, the
 * title and text fields, and the tutorial, trial and image values. It turns panel actions into
 * RootPayload messages posted to web views. The web view services are not passed to the
 * constructor; they arrive through RegisterWebviewService, which has to run before any command or
 * method that posts. SetAsDefault writes the current activity's play options into the user object
 * from the config service, then posts a save or sync message and shows a confirmation alert.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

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
    public class ActivityPanelControlViewModel : ViewModelBase
    {
        /// <summary>
        /// The main service carries view-response, trial and play-option messages, and the tutorial
        /// service carries only tutorial requests. Both stay null until RegisterWebviewService
        /// assigns them.
        /// </summary>
        IShowWebViewService _webViewService;
        IShowWebViewService _tutorialWebViewService;
        IConfigService _configService;
        /// <summary>
        /// Stored from the constructor but not read anywhere in this class.
        /// </summary>
        ICalvoDorService _calvodorService;
        IMessageBoxService _messageBoxService;

        /// <summary>
        /// The activity currently shown in the panel. ExecuteViewResponseCommand serializes its
        /// ActivityBase and SetAsDefault reads its play settings, so it must be set before either
        /// runs.
        /// </summary>
        private ActivityBaseViewModel _activityBaseViewModel;
        public ActivityBaseViewModel ActivityViewModel
        {
            get => _activityBaseViewModel; set
            {
                _activityBaseViewModel = value;
                RaisePropertyChanged(() => ActivityViewModel);
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        private string _proText;
        public string ProText
        {
            get => _proText;
            set
            {
                _proText = value;
                RaisePropertyChanged(() => ProText);
            }
        }

        public string Token { get; internal set; }
        /// <summary>
        /// Exposes the main web view service, which is null until RegisterWebviewService has run.
        /// </summary>
        public IShowWebViewService ShowWebViewService => _webViewService;

        /// <summary>
        /// One flag per activity option control. ClearVisible sets every one of them to false, and
        /// nothing in this class sets any of them to true.
        /// </summary>
        private bool _multipleChoiceControlVisible;
        public bool MultipleChoiceControlVisible
        {
            get => _multipleChoiceControlVisible; set
            {
                _multipleChoiceControlVisible = value;
                RaisePropertyChanged(() => MultipleChoiceControlVisible);
            }
        }
        private bool _shortAnswerControlVisible;
        public bool ShortAnswerControlVisible
        {
            get => _shortAnswerControlVisible; set
            {
                _shortAnswerControlVisible = value;
                RaisePropertyChanged(() => ShortAnswerControlVisible);
            }
        }
        private bool _wordCloudControlVisible;
        public bool WordCloudControlVisible
        {
            get => _wordCloudControlVisible; set
            {
                _wordCloudControlVisible = value;
                RaisePropertyChanged(() => WordCloudControlVisible);
            }
        }
        private bool _slideDrawingControlVisible;
        public bool SlideDrawingControlVisible
        {
            get => _slideDrawingControlVisible; set
            {
                _slideDrawingControlVisible = value;
                RaisePropertyChanged(() => SlideDrawingControlVisible);
            }
        }
        private bool _imageUploadControlVisible;
        public bool ImageUploadControlVisible
        {
            get => _imageUploadControlVisible; set
            {
                _imageUploadControlVisible = value;
                RaisePropertyChanged(() => ImageUploadControlVisible);
            }
        }

        private bool _audioRecordControlVisible;
        public bool AudioRecordControlVisible
        {
            get => _audioRecordControlVisible; set
            {
                _audioRecordControlVisible = value;
                RaisePropertyChanged(() => AudioRecordControlVisible);
            }
        }
        private bool _videoRecordControlVisible;
        public bool VideoRecordControlVisible
        {
            get => _videoRecordControlVisible; set
            {
                _videoRecordControlVisible = value;
                RaisePropertyChanged(() => VideoRecordControlVisible);
            }
        }
        private bool _fillinBlanksControlVisible;
        public bool FillinBlanksControlVisible
        {
            get => _fillinBlanksControlVisible; set
            {
                _fillinBlanksControlVisible = value;
                RaisePropertyChanged(() => FillinBlanksControlVisible);
            }
        }
        private bool _proTutorialUserControlVisible;
        public bool ProTutorialUserControlVisible
        {
            get => _proTutorialUserControlVisible; set
            {
                _proTutorialUserControlVisible = value;
                RaisePropertyChanged(() => ProTutorialUserControlVisible);
            }
        }
        /// <summary>
        /// ClearVisible leaves this flag, ActivityId, IsDropDownOpen and ActivityViewModel as they
        /// are, so they survive a panel reset.
        /// </summary>
        private bool _isRootVisible;
        public bool IsRootVisible
        {
            get => _isRootVisible; set
            {
                _isRootVisible = value;
                RaisePropertyChanged(() => IsRootVisible);
            }
        }

        private bool _showProLabel;
        public bool ShowProLabel
        {
            get => _showProLabel;

            set
            {
                _showProLabel = value;
                RaisePropertyChanged(() => ShowProLabel);
            }
        }

        private string _activityId;
        public string ActivityId
        {
            get => _activityId;

            set
            {
                _activityId = value;
                RaisePropertyChanged(() => ActivityId);
            }
        }
        private bool _isDropDownOpen;
        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;

            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged(() => IsDropDownOpen);
            }
        }

        private bool _showTutorialButton;
        public bool ShowTutorialButton
        {
            get => _showTutorialButton;

            set
            {
                _showTutorialButton = value;
                RaisePropertyChanged(() => ShowTutorialButton);
            }
        }

        private string _videoId;
        public string VideoId
        {
            get => _videoId;

            set
            {
                _videoId = value;
                RaisePropertyChanged(() => VideoId);
            }
        }

        private string _trialId;
        public string TrialId
        {
            get => _trialId;

            set
            {
                _trialId = value;
                RaisePropertyChanged(() => TrialId);
            }
        }

        private string _imageSource;
        public string ImageSource
        {
            get => _imageSource;

            set
            {
                _imageSource = value;
                RaisePropertyChanged(() => ImageSource);
            }
        }

        /// <summary>
        /// Only the commands and the config, CalvoDor and message box services are set up here.
        /// The web view services come later, so the commands exist before anything they post to is
        /// in place.
        /// </summary>
        public ActivityPanelControlViewModel(IConfigService configService, ICalvoDorService calvoDorService, IMessageBoxService messageBoxService)
        {
            _configService = configService;
            _calvodorService = calvoDorService;
            _messageBoxService = messageBoxService;
            ViewResponseCommand = new RelayCommand(ExecuteViewResponseCommand);
            PlayCommand = new RelayCommand<string>(ExecutePlayCommand);
            UpgradeToProCommand = new RelayCommand<string>(ExecuteUpgradeToProCommand);
        }

        /// <summary>
        /// Calling this again replaces both targets, and every later message goes to the new
        /// services.
        /// </summary>
        public void RegisterWebviewService(IShowWebViewService webViewService, IShowWebViewService tutorialWebviewService)
        {
            _webViewService = webViewService;
            _tutorialWebViewService = tutorialWebviewService;
        }

        /// <summary>
        /// Resets the panel to a blank state. Every option control, the pro label and the tutorial
        /// button are hidden, the text and id fields become empty strings and ImageSource becomes
        /// null. Each assignment raises its own PropertyChanged, so bound views update one property
        /// at a time.
        /// </summary>
        public void ClearVisible()
        {
            this.MultipleChoiceControlVisible = false;
            this.ShortAnswerControlVisible = false;
            this.WordCloudControlVisible = false;
            this.SlideDrawingControlVisible = false;
            this.ImageUploadControlVisible = false;
            this.AudioRecordControlVisible = false;
            this.VideoRecordControlVisible = false;
            this.FillinBlanksControlVisible = false;
            this.ProTutorialUserControlVisible = false;
            this.ShowProLabel = false;
            this.ShowTutorialButton = false;
            this.Title = "";
            this.Text = "";
            this.VideoId = "";
            this.ProText = "";
            this.TrialId = "";
            this.ImageSource = null;
        }

        public RelayCommand ViewResponseCommand { get; private set; }

        /// <summary>
        /// Opens the pane to the response viewer
        /// </summary>
        public void ExecuteViewResponseCommand()
        {
            Calvodor2.Logging.LogService.LogInfo("Clicked \"View Response\" button from Taskpane", true);
            // The whole activity is serialized through ActivityManager and sent as the data of a
            // ShowResponse payload on the main web view.
            string json = ActivityManager.Instance.ToJson(ActivityViewModel.ActivityBase);
            Core.DTO.RootPayload payload = new Core.DTO.RootPayload()
            {
                Type = Core.Model.PayloadStatus.ShowResponse,
                Data = json
            };

            _webViewService.PostWebMessage(payload, true);
        }

        internal void SetAsDefault(IntPtr owner)
        {
            // The play options are written into the User object returned by GetConfig before any
            // message is posted, so they change there even when a sync message is sent instead of
            // a save.
            Core.DTO.User user = _configService.GetConfig().UserInfo.User;
            user.UserPreferences.PlayOptions.StartWithSlide = ActivityViewModel.StartWithSlide;
            user.UserPreferences.PlayOptions.AutoMinimize = ActivityViewModel.CanMinimizeWindow;
            if (ActivityViewModel.CanCountDown)
            {
                // Index 0 stores CountDownTime unchanged and any other index stores it times 60.
                // For example, a CountDownTime of 2 stays 2 at index 0 and becomes 120 at index 1.
                user.UserPreferences.PlayOptions.CountDown = ActivityViewModel.TimeSelectedIndex == 0 ? ActivityViewModel.CountDownTime : ActivityViewModel.CountDownTime * 60;
            }
            else
            {
                // A disabled countdown stores 0, which the check below treats as no countdown.
                user.UserPreferences.PlayOptions.CountDown = 0;
            }

            Core.DTO.RootPayload payload = new Core.DTO.RootPayload()
            {
                Type = Core.Model.PayloadStatus.SavePlayOptions,
                Data = ActivityManager.Instance.ToJson(user.UserPreferences.PlayOptions)
            };

            // When the countdown is 0 or less and both StartWithSlide and AutoMinimize are false,
            // the SavePlayOptions payload is replaced by a SyncPlayOptions payload with null data.
            // For example, a countdown of 0 with both switches off sends sync, while a countdown
            // of 30 alone still sends save.
            if (user.UserPreferences.PlayOptions.CountDown <= 0 && !user.UserPreferences.PlayOptions.StartWithSlide
                && !user.UserPreferences.PlayOptions.AutoMinimize)
            {
                payload = new Core.DTO.RootPayload()
                {
                    Type = Core.Model.PayloadStatus.SyncPlayOptions,
                    Data = null
                };
            }

            _webViewService.PostWebMessage(payload, false);

            // The same confirmation alert, owned by the given window handle, appears after either
            // payload is posted.
            _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.default_play_options"), Services.Interfaces.AlertDialogIcon.Info, owner, true);
        }
        public RelayCommand<string> PlayCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Passes the command parameter straight to ShowTutorial, so a null or empty parameter
        /// requests a tutorial with no data.
        /// </summary>
        public void ExecutePlayCommand(string videoId)
        {
            ShowTutorial(videoId);
        }
        public RelayCommand<string> UpgradeToProCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Opens Free Trial window
        /// </summary>
        public void ExecuteUpgradeToProCommand(string id)
        {
            // The id goes to ShowTrialWindow unchanged, whatever its value.
            ShowTrialWindow(id);
        }

        /// <summary>
        /// Posts a ShowTutorial payload on the tutorial web view, not the main one. A null or empty
        /// videoId sends null data instead of a serialized empty string. Any other id is serialized
        /// as a JSON string, so "abc" is sent as "\"abc\"".
        /// </summary>
        internal void ShowTutorial(string videoId = null)
        {
            Calvodor2.Logging.LogService.LogDebug("ShowTutorial: " + videoId);
            Calvodor2.Logging.LogService.LogInfo("Clicked \"Show Tutorial\" button", true);
            Core.DTO.RootPayload payload = new Core.DTO.RootPayload()
            {
                Type = Core.Model.PayloadStatus.ShowTutorial,
                Data = string.IsNullOrEmpty(videoId) ? null : ActivityManager.Instance.ToJson(videoId)
            };

            _tutorialWebViewService.PostWebMessage(payload, true);
        }

        /// <summary>
        /// Unlike ShowTutorial, the id is always serialized, even when it is null or empty, and the
        /// ShowTrial payload goes to the main web view.
        /// </summary>
        internal void ShowTrialWindow(string id)
        {
            Calvodor2.Logging.LogService.LogDebug("ShowTrialWindow: " + id);
            Calvodor2.Logging.LogService.LogInfo("[C] Clicked \"Try Pro\\Upgrade To Pro\" button", true);
            Core.DTO.RootPayload payload = new Core.DTO.RootPayload()
            {
                Type = Core.Model.PayloadStatus.ShowTrial,
                Data = ActivityManager.Instance.ToJson(id)
            };

            _webViewService.PostWebMessage(payload, true);
        }
    }
}
