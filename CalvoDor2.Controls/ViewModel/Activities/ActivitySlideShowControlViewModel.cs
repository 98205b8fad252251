/*
 * Drives the timer, response count and activity button shown on a slide during a slideshow, and
 * opens, restarts, reopens or closes the activity in the web view. Initialize must run before the
 * button is used: it stores the web-view service and the presentation name that scopes all
 * messenger subscriptions, then clears the display. A click goes through ShowActivityView, which
 * reopens a running activity, rejects locked types, retrieves finished results, or calls
 * StartActivity. Messages from elsewhere then push the response count, countdown syncs, voting
 * start and stop, restarts and close events. These handlers share the DispatcherTimer, the _time
 * value and the ActivityManager singleton's in-progress state, and they all finish through Reset.
 */
using Calvodor2.Logging;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Navigation;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using Convert = System.Convert;

namespace CalvoDor2.Controls.ViewModel.Activities
{
    /// <summary>
    /// View Model for ActivitySlideShowControl.xaml
    /// </summary>
    public class ActivitySlideShowControlViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The activity bound to this slide control. Its ActivityBase.ActivityId is non-empty once
        /// a run has results, and handlers in this class compare it against message ids and against
        /// ActivityManager.Instance.ActivityId.
        /// </summary>
        public Core.Model.Activity Activity { get; set; }

        public int SubmissionCount
        {
            get => _submissionCount;
            set
            {
                _submissionCount = value;
                RaisePropertyChanged(() => SubmissionCount);
            }
        }

        public string TimeValue
        {
            get => _timeValue;
            set
            {
                _timeValue = value;
                RaisePropertyChanged(() => TimeValue);
            }
        }

        public bool ShowTimer
        {
            get => _showTimer;
            set
            {
                _showTimer = value;
                RaisePropertyChanged(() => ShowTimer);
            }
        }

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public double TimerWidth
        {
            get => _timerWidth;
            set
            {
                _timerWidth = value;
                RaisePropertyChanged(() => TimerWidth);
            }
        }

        public double ImageOpacity
        {
            get => _imageOpacity;
            set
            {
                _imageOpacity = value;
                RaisePropertyChanged(() => ImageOpacity);
            }
        }

        #endregion
        #region Variables

        private IShowWebViewService _webViewService;
        private string _pptName;
        private SlideProcessingService _slideProcessingService;
        private IMessageBoxService _messageBoxService;
        /// <summary>
        /// The mode flags choose which branch dt_Tick runs. StartActivity and RestartActivity set
        /// one of them from CanCountDown, VotingStarted sets the stopwatch flag, and Reset clears
        /// both.
        /// </summary>
        private bool _isTimer;
        private bool _isStopWatch;
        /// <summary>
        /// Created fresh by StartActivity and RestartActivity, then stopped, detached and nulled by
        /// Reset, so it is null whenever no activity is running on this control.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Time shown by the timer: it counts up in stopwatch mode, counts down in timer mode, and
        /// is overwritten by SyncCountDownMessage.
        /// </summary>
        private TimeSpan _time;
        private int _submissionCount;
        private string _timeValue;
        private bool _showTimer;
        private string _image;
        private double _timerWidth;
        private double _imageOpacity;
		private IConfigService _configService;
        #endregion

        /// <summary>
        /// Creates and initializes the view model.
        /// </summary>
        public ActivitySlideShowControlViewModel(IMessageBoxService messageBoxService, IConfigService configService)
        {
            // The display starts blank as 00:00 at width 36 with the timer hidden; Initialize and
            // Reset bring it back to this same state.
            _messageBoxService = messageBoxService;
            _configService = configService;
            SubmissionCount = 0;
            TimeValue = "00:00";
            TimerWidth = 36;
            ShowTimer = false;
            ShowActivityViewCommand = new RelayCommand(ExecuteShowActivityViewCommand);
        }

        /// <summary>
        /// Responsible for initialization of view and its components
        /// </summary>
        /// <param name="webViewService"></param>
        /// <param name="slideProcessingService"></param>
        /// <param name="pptName"></param>
        public void Initialize(IShowWebViewService webViewService, SlideProcessingService slideProcessingService, string pptName)
        {
            // The last show's subscriptions go first, under the name they were made with, so each
            // show registers this shared instance once.
            UnRegisterMessages();
            _webViewService = webViewService;
            _pptName = pptName;
            _slideProcessingService = slideProcessingService;
            // _pptName has to be assigned before this call, because RegisterMessages uses it as
            // the messenger token; only messages sent with the same presentation name reach this
            // instance.
            RegisterMessages();
            Reset();
        }

        /// <summary>
        /// Gets the Service
        /// </summary>
        /// <returns></returns>
        public IShowWebViewService GetWebViewService()
        {
            return _webViewService;
        }

        /// <summary>
        /// Timer Event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dt_Tick(object sender, EventArgs e)
        {
	        // In stopwatch mode the current value is displayed first and then advanced. StartTimer
	        // seeds _time at one second, so the ticks show 00:01, 00:02 and so on.
	        if (_isStopWatch)
	        {
		        string value;
		        // Hours are shown only once the elapsed time reaches an hour, and the timer is
		        // widened to fit. For example, 3725 seconds shows 01:02:05 at width 54, while 125
		        // seconds shows 02:05 at width 36.
		        if (_time.Hours > 0)
		        {
			        value = string.Format("{0:00}:{1:00}:{2:00}", _time.Hours, _time.Minutes, _time.Seconds);
			        TimerWidth = 54;
		        }
		        else
		        {
			        value = string.Format("{0:00}:{1:00}", _time.Minutes, _time.Seconds);
			        TimerWidth = 36;
		        }

		        TimeValue = value;
		        _time = _time.Add(TimeSpan.FromSeconds(1));
	        }
	        // In countdown mode the value is shown and then decremented. When it reaches zero or
	        // goes below, the timer stops and the display is pinned to 00:00.
	        if (_isTimer)
	        {
		        TimeValue = string.Format("{0:00}:{1:00}", _time.Minutes, _time.Seconds);
		        if (_time == TimeSpan.Zero || _time.TotalSeconds < 0)
		        {
			        dispatcherTimer.Stop();
			        TimeValue = "00:00";
		        }
		        else
		        {
			        _time = _time.Add(TimeSpan.FromSeconds(-1));
		        }
	        }
        }
        
        #region Commands

        public RelayCommand ShowActivityViewCommand { get; private set; }
        

        #endregion
        public async void ExecuteShowActivityViewCommand()
        {
            // Queues ShowActivityView on the dispatcher of the calling thread. Because the method
            // is async void, exceptions are not returned to the command.
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () => { await ShowActivityView(); });
        }

        /// <summary>
        /// Responsible for showing the Activity
        /// </summary>
        private async Task ShowActivityView()
        {
            // Another activity, or this one, is already running. The same activity is simply
            // brought back into view; a different one needs the user to confirm before this
            // control's timer state is cleared and the new start continues.
            if (ActivityManager.Instance.IsActivityInProgress && !Activity.IsLocked)
            {
                if (ActivityManager.Instance.ActivityId == Activity.ActivityBase.ActivityId)
                {
                    var rootPayload = new RootPayload
                    {
                        Type = PayloadStatus.RestoreWebView,
                        Data = null
                    };
                    _webViewService.PostWebMessage(rootPayload);
                    try
                    {
                        _webViewService.RestoreWebView();
                    }
                    catch (Exception e)
                    {
                        LogService.LogDebug(e.ToString());
                    }

                    return;
                }

                // If the user declines the on-going-activity alert, nothing changes and the
                // running activity keeps going.
                if (!_messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.on_going_activity"), AlertDialogIcon.Question))
                {
                    return;
                }

                Reset();
            }

            // Locked activities never start. A user without Pro who picks an audio record, word
            // cloud or leaderboard gets the Pro-only alert; every other locked case gets the
            // basic-plan alert.
            if (Activity.IsLocked)
            {
                LogService.LogInfo($"[S] Clicked \"{Activity.ActivityType}\" button (locked)");
                if (!_configService.GetConfig().UserInfo.User.IsOnPro)
                {
                    if (Activity.ActivityType == ActivityType.AudioRecord ||
                        Activity.ActivityType == ActivityType.WordCloud ||
                        Activity.ActivityType == ActivityType.LeaderBoard)
                    {
                        _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.only_pro_activity"), AlertDialogIcon.Info);
                        return;
                    }
                }
                _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.basic_plan"), AlertDialogIcon.Info);
                return;
            }
            // A non-empty ActivityId means this activity already has a finished run. That run's
            // results are reopened in the web view instead of starting a new run.
            if (!string.IsNullOrEmpty(Activity.ActivityBase.ActivityId))
            {
                ActivityManager.Instance.Reset();
                Image = ActivityManager.Instance.GetImage(Activity.ActivityBase.ActivityType,
                    Activity.ActivityBase.ActivityId, Activity.IsLocked,
                    Activity.IsQuizMode);
                // Refreshes the slide URL or image on the activity before it is serialized, so the
                // result view gets the current slide.
                await UpdateSlideUrl();
                var serializedActivity = ActivityManager.Instance.ToJson(Activity);
                var rootPayload = new RootPayload
                {
                    Type = PayloadStatus.RetrieveResult,
                    Data = serializedActivity
                };
                LogService.LogInfo($"[S] Clicked \"{Activity.ActivityType}\" button (green)");
                _webViewService.PostWebMessage(rootPayload);
                _webViewService.RestoreWebView();
                return;
            }

            // A new run (the "blue" state) clears the response count. Without an internet
            // connection only the ShowCountDown payload is posted: no timer starts and
            // ActivityManager is not marked in progress.
            SubmissionCount = 0;
            LogService.LogInfo($"[S] Clicked \"{Activity.ActivityType}\" button (blue)");
            if (!Utility.IsInternetConnectionAvailable())
            {
                var serializedActivity = ActivityManager.Instance.ToJson(Activity);
                var rootPayload = new RootPayload
                {
                    Type = PayloadStatus.ShowCountDown,
                    Data = serializedActivity
                };
                _webViewService.PostWebMessage(rootPayload);
                return;
            }

            await StartActivity();
        }

        private async Task UpdateSlideUrl()
        {
            // The slide upload status can still be missing right after the slide opens. The loop
            // polls up to ten more times at 100 ms each, so it waits about one second at most; if
            // it is still null, the activity is left unchanged.
            var result = _slideProcessingService.GetCurrentSlideAndStepUploadStatus();
            if (result == null)
            {
                var retry = 1;
                while (retry <= 10)
                {
                    LogService.LogDebug($"Retrying to retrieve upload status: {retry}");
                    await Task.Delay(100); // Delay added to allow task to start processing slide
                    retry++;
                    result = _slideProcessingService.GetCurrentSlideAndStepUploadStatus();
                    if (result != null)
                        break;
                }    
            }
            if (result != null)
            {
                // An uploaded slide is referenced by its URL. Otherwise the local slide file is
                // read and embedded as base64 in the activity.
                if (!string.IsNullOrEmpty(result.Url))
                {
                    Activity.ActivityBase.ActivitySlideUrl = result.Url;
                }
                else
                {
                    Activity.ActivityBase.Base64EncodedImage =
                        Convert.ToBase64String(File.ReadAllBytes(result.FilePath));
                }    
            }
        }


        /// <summary>
        /// Restarts Activity
        /// </summary>
        private void RestartActivity()
        {
            // Unregistering before registering leaves this instance with a single subscription per
            // message type, so handlers don't run twice after repeated starts.
            UnRegisterMessages();
            RegisterMessages();

            // A new timer is created because Reset may have nulled the previous one; without it
            // StartTimer would do nothing.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dt_Tick;


            // Countdown or stopwatch mode, along with the minimize behaviour, is taken from
            // ActivityManager's restarted activity rather than from this control's Activity.
            var restartedActivity = ActivityManager.Instance.RestartedActivity;
            if (restartedActivity.CanCountDown)
            {
                _isTimer = true;
            }
            else
            {
                _isStopWatch = true;
            }

            // Records in the shared ActivityManager that the restarted activity is running.
            // ShowActivityView and Check read this state to decide whether a click reopens the run
            // or asks to replace it.
            ActivityManager.Instance.IsActivityInProgress = true;
            ActivityManager.Instance.IsThereAnyActivity = true;
            ActivityManager.Instance.ActivityId = restartedActivity.ActivityId;
            StartTimer();
            if (restartedActivity.CanMinimize)
            {
                _webViewService.MinimizeWebView();
            }

            Image = ActivityManager.Instance.GetImage(Activity.ActivityBase.ActivityType,
                Activity.ActivityBase.ActivityId, Activity.IsLocked,
                Activity.IsQuizMode);
        }

        /// <summary>
        /// Starts Activity
        /// </summary>
        private async Task StartActivity(bool showView = true, WebViewOpenMode mode = WebViewOpenMode.Window,
            bool isRestart = false)
        {
            // This method does the same subscription refresh and timer setup as RestartActivity,
            // but it takes the mode and minimize behaviour from this control's Activity.
            UnRegisterMessages();
            RegisterMessages();

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dt_Tick;
            // The slide URL or image must be set before ToJson, because the ShowCountDown payload
            // carries the serialized activity.
            await UpdateSlideUrl();
            var serializedActivity = ActivityManager.Instance.ToJson(Activity);
            var rootPayload = new RootPayload
            {
                Type = PayloadStatus.ShowCountDown,
                Data = serializedActivity
            };

            ShowTimer = true;
            if (Activity.ActivityBase.CanCountDown)
            {
                _isTimer = true;
            }
            else
            {
                _isStopWatch = true;
            }
            ActivityManager.Instance.IsActivityInProgress = true;
            ActivityManager.Instance.IsThereAnyActivity = true;
            ActivityManager.Instance.ActivityId = Activity.ActivityBase.ActivityId;

            // A restart sends isRestart as true, so no ShowCountDown payload is posted; only the
            // local timer and the ActivityManager state are set up.
            if (!isRestart)
            {
                _webViewService.PostWebMessage(rootPayload, showView);
            }

            // StartTimer only starts ticking in stopwatch mode. In countdown mode the display is
            // updated by OnSyncCountDownMessageReceived.
            StartTimer();

            // Activities that allow minimizing hide the web view while they run; the rest bring it
            // forward, and a failed restore is only logged.
            if (Activity.ActivityBase.CanMinimize)
            {
                _webViewService.MinimizeWebView();
            }
            else
            {
                try
                {
                    _webViewService.RestoreWebView();
                }
                catch (Exception e)
                {
                    LogService.LogDebug(e.ToString());
                }
            }

            // Reports the change to the activity once the run has been set up.
            Activity.NotifyActivityChanged(ActivityUpdateAction.Modified);
        }


        /// <summary>
        /// Responsible for registering all the communication messages used in this module
        /// </summary>
        private void RegisterMessages()
        {
            // Every subscription uses _pptName as its token, so only messages sent with the same
            // presentation name arrive here.
            Messenger.Default.Register<CloseSubmissionMessage>(this, _pptName,
                OnCloseSubmissionMessageReceived);
            Messenger.Default.Register<RestartActivityMessage>(this, _pptName,
                OnRestartActivityMessageReceived);
            Messenger.Default.Register<ResetActivityMessage>(this, _pptName,
                OnResetActivityMessageReceived);
            Messenger.Default.Register<SyncCountDownMessage>(this, _pptName,
                OnSyncCountDownMessageReceived);
            Messenger.Default.Register<ResetControlsMessage>(this, _pptName,
                OnResetControlsMessageReceived);
            Messenger.Default.Register<UpdateParticipantCountMessage>(this, _pptName,
                OnUpdateParticipantCountMessageReceived);
            Messenger.Default.Register<VotingActionMessage>(this, _pptName,
                OnVotingActionMessageReceived);
        }

        private void UnRegisterMessages()
        {
            Messenger.Default.Unregister<CloseSubmissionMessage>(this, _pptName,
                OnCloseSubmissionMessageReceived);
            Messenger.Default.Unregister<RestartActivityMessage>(this, _pptName,
                OnRestartActivityMessageReceived);
            Messenger.Default.Unregister<ResetActivityMessage>(this, _pptName,
                OnResetActivityMessageReceived);
            Messenger.Default.Unregister<SyncCountDownMessage>(this, _pptName,
                OnSyncCountDownMessageReceived);  
            Messenger.Default.Unregister<ResetControlsMessage>(this, _pptName,
                OnResetControlsMessageReceived);
            Messenger.Default.Unregister<UpdateParticipantCountMessage>(this, _pptName,
                OnUpdateParticipantCountMessageReceived);
            Messenger.Default.Unregister<VotingActionMessage>(this, _pptName,
                OnVotingActionMessageReceived);
        }

        /// <summary>
        /// Marks no activity as running in the shared manager and clears this control's timer and
        /// count.
        /// </summary>
        private void OnResetControlsMessageReceived(ResetControlsMessage obj)
        {
            ActivityManager.Instance.IsActivityInProgress = false;
            Reset();
        }

        private void OnSyncCountDownMessageReceived(SyncCountDownMessage obj)
        {
            // Takes the remaining seconds as given and shows minutes and seconds. For example, 125
            // shows 02:05; zero or a negative value shows 00:00 at the normal width.
            _time = TimeSpan.FromSeconds(obj.RemainingSeconds);
            TimeValue = string.Format("{0:00}:{1:00}", _time.Minutes, _time.Seconds);
            if (_time == TimeSpan.Zero ||  _time.TotalSeconds < 0)
            {
                TimeValue = "00:00";
                TimerWidth = 36;
            }
        }

        private void OnVotingActionMessageReceived(VotingActionMessage obj)
        {
            // A start makes this control's activity the running one and starts the stopwatch. Any
            // other action clears the shared running state and resets the display.
            if (obj.VotingAction == VotingAction.Started)
            {
                ActivityManager.Instance.IsActivityInProgress = true;
                ActivityManager.Instance.ActivityId = Activity.ActivityBase.ActivityId;
                VotingStarted();
            }
            else
            {
                ActivityManager.Instance.IsActivityInProgress = false;
                ActivityManager.Instance.ActivityId = null;
                VotingStopped();
            }
        }

        private void VotingStopped()
        {
            LogService.LogDebug("VotingStopped");
            Reset();
        }

        private void VotingStarted()
        {
            LogService.LogDebug("VotingStarted");
            ShowTimer = true;
            _isStopWatch = true;
            // After Initialize or Reset there is no timer, so one is made with dt_Tick; a timer a
            // start already made keeps its one dt_Tick. It then runs as a stopwatch from one
            // second.
            if (dispatcherTimer == null)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += dt_Tick;
            }
            StartTimer();
        }

        private void OnUpdateParticipantCountMessageReceived(UpdateParticipantCountMessage obj)
        {
            // Replaces the shown response count with the count in the message.
            SubmissionCount = obj.Count;
        }

        private void OnResetActivityMessageReceived(ResetActivityMessage obj)
        {
            if (Activity == null)
            {
                return;
            }

            // Refreshes the button image from the activity's current id, lock and quiz state,
            // leaving the timer untouched.
            Image = ActivityManager.Instance.GetImage(Activity.ActivityBase.ActivityType,
                Activity.ActivityBase.ActivityId, Activity.IsLocked,
                Activity.IsQuizMode);
        }

        private async void OnRestartActivityMessageReceived(RestartActivityMessage obj)
        {
            // This control's timer state is cleared first. A control whose activity matches the
            // message, by its current or saved id, takes the new run id and starts again without
            // reposting the countdown view.
            Reset();
            if (Activity.ActivityBase.ActivityId == obj.ActivityId || Activity.ActivityId == obj.ActivityId)
            {
                Activity.ActivityId = null;
                Activity.ActivityBase.ActivityId = obj.RestartActivityId;
                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    await StartActivity(false, isRestart: true);
                });
            }
            else
            {
                // Controls whose activity does not match pass the restart to ActivityManager and
                // set up their timer from the restarted activity; a failure there is only logged.
                ActivityManager.Instance.NotifyRestartActivity(obj);
                try
                {
                    RestartActivity();
                }
                catch (Exception e)
                {
                    LogService.LogDebug(e.ToString());
                }
            }
        }

        private void OnCloseSubmissionMessageReceived(CloseSubmissionMessage obj)
        {
            if (Activity.ActivityBase.ActivityId == obj.ActivityId)
            {
                // With no responses, the id is moved out of ActivityBase, so GetImage and
                // ShowActivityView treat the activity as not yet run, while the id is still kept
                // on Activity.
                if (!obj.HasResponses)
                {
                    // we need to keep the ActivityId so that it gets saved and loaded on return
                    Activity.ActivityId = Activity.ActivityBase.ActivityId;
                    Activity.ActivityBase.ActivityId = null;
                }

                // Update clears the shared running state and refreshes the image before the change
                // is reported.
                Update();
                // If NotifyActivityChanged returns false, ActivityManager is told about the close
                // instead.
                if (!Activity.NotifyActivityChanged(ActivityUpdateAction.Modified, true))
                {
                    // this will trigger clear on all page activities.
                    ActivityManager.Instance.NotifyActivityResponseReceived(obj);
                }
            }
            else
            {
                // A non-matching control resets itself only when it is not the one ActivityManager
                // has recorded as running; the close is always passed to ActivityManager.
                if (ActivityManager.Instance.ActivityId != Activity.ActivityBase.ActivityId)
                {
                    Update();
                }

                ActivityManager.Instance.NotifyActivityResponseReceived(obj);
            }

            // The web view is brought back only when a session has started and the message asks
            // for it.
            if (ActivityManager.Instance.IsSessionStarted && obj.RestoreWebView)
            {
                _webViewService.RestoreWebView();
            }
        }

        private void Update()
        {
            // Clears the shared running state before the image is refreshed and the timer is
            // reset.
            ActivityManager.Instance.IsActivityInProgress = false;
            ActivityManager.Instance.ActivityId = null;
            Image = ActivityManager.Instance.GetImage(Activity.ActivityBase.ActivityType,
                Activity.ActivityBase.ActivityId, Activity.IsLocked,
                Activity.IsQuizMode);
            Reset();
        }

        private void StartTimer()
        {
	        if (dispatcherTimer != null)
	        {
		        // Ticks once per second. _time is only seeded and the timer only started in
		        // stopwatch mode.
		        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);

		        if (_isStopWatch)
		        {
			        _time = TimeSpan.FromSeconds(1);
			        dispatcherTimer.Start();
		        }
	        }
        }

        private void Reset()
        {
            ShowTimer = false;
            TimeValue = "00:00";
            TimerWidth = 36;
            SubmissionCount = 0;
            _isTimer = false;
            _isStopWatch = false;

	        // The timer is stopped, detached and dropped, so any leftover tick cannot change the
	        // display, and a new timer is needed before StartTimer will run again.
	        if (dispatcherTimer != null)
	        {
		        dispatcherTimer.Stop();
		        dispatcherTimer.Tick -= dt_Tick;
		        dispatcherTimer = null;
	        }
        }

        public void ResetWebview()
        {
            // After this, any path that posts to or restores the web view needs a new service from
            // Initialize.
            _webViewService = null;
        }

        public async Task Check()
        {
            // While an activity runs, the timer is shown only on the control whose activity id
            // matches the one recorded in ActivityManager.
            if (ActivityManager.Instance.IsActivityInProgress)
            {
                if (Activity.ActivityBase.ActivityId != ActivityManager.Instance.ActivityId)
                {
                    ShowTimer = false;
                }
                else
                {
                    ShowTimer = true;
                }
            }
            else if (Activity.ActivityBase.StartWithSlide && Activity.ActivityBase.ActivityId == null && !Activity.IsLocked)
            {
                // A start-with-slide activity starts automatically on this slide only when it is
                // unlocked and has no run yet.
                await Task.Delay(100); // Delay added to allow task to start processing slide
                await StartActivity();
            }
        }
    }
}
