/*
 * Connects a running PowerPoint slide show to the activity features. It receives messages sent
 * under the presentation name, inserts whiteboard, web-page, snapshot and quiz slides during the
 * show, tracks the activity on the current slide and passes that activity's changes to the web
 * views and the activity service. The constructor registers the message handlers.
 * RegisterWebViewService then stores the slide show window and web view and builds slide
 * processing on its own STA dispatcher. SlideShowBegin, UpdateView and EndSlideShow frame each
 * show. _currentActivity and _currentSlide are set through GetTaskpaneActivity and read by most
 * handlers; EndSlideShow moves them into the _temp fields so that updates arriving after the show
 * are still saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.BL;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Navigation;
using CalvoDor2.Controls.Navigation.Helpers;
using CalvoDor2.Controls.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Newtonsoft.Json;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Office = Microsoft.Office.Core;


namespace Calvodor2.PowerPoint.Services
{
    /// <summary>
    /// Defines the <see cref="SlideManagerService" />
    /// </summary>
    public partial class SlideManagerService
    {
        /// <summary>
        /// Slide processing instance created on the STA dispatcher by RegisterWebViewService. It
        /// stays null until that queued work has run.
        /// </summary>
        public SlideProcessingService SlideProcessingService => _slideProcessingService;

        /// <summary>
        /// Saves activities back to their slides. Most handlers here end with UpdateActivity,
        /// passing a slide and up to two flags.
        /// </summary>
        private Calvodor2.PowerPoint.Services.Interfaces.IActivityService _activityService;

        private IConfigService _configService;
        private ICalvoDorService _calvoDorService;
        private IInsertSlideService _insertSlideService;

        private IMessageBoxService _messageBoxService;
        /// <summary>
        /// Slide show web view supplied by RegisterWebViewService. Slide uploads, quiz summaries,
        /// re-toggling, snapshots and hiding at the end of the show all go through it, so it must
        /// be set before those handlers run.
        /// </summary>
        private IShowWebViewService _showWebviewService;
        /// <summary>
        /// Web view passed to the constructor. Only the correct-answer updates in
        /// currentActivity_ActivityUpdated are posted to it.
        /// </summary>
        private IShowWebViewService _mainWebViewService;
        /// <summary>
        /// Set only through SetSlideShowOverlaysService. UpdateView calls it and logs the exception
        /// if it is still null.
        /// </summary>
        private SlideShowOverlaysService _slideShowOverlaysService = null;

        /// <summary>
        /// Activity and slide that EndSlideShow keeps after the show, so late ActivityUpdated
        /// events can still be saved. currentActivity_ActivityUpdated clears them once a submission
        /// closes.
        /// </summary>
        private Activity _tempActivity;
        private Slide _tempSlide;
        /// <summary>
        /// Activity on the slide currently shown, and that slide. While an activity is current,
        /// currentActivity_ActivityUpdated is subscribed to its ActivityUpdated event.
        /// </summary>
        private Activity _currentActivity;
        private Slide _currentSlide;
        /// <summary>
        /// Messenger token. Every handler here listens only for messages sent with this
        /// presentation name, and UpdatePptName moves all of them to a new name.
        /// </summary>
        private string _pptName;
        /// <summary>
        /// Window of the running show. Several handlers fetch it again from PowerPoint when it is
        /// null or when a COM call on it throws. EndSlideShow sets it back to null.
        /// </summary>
        public SlideShowWindow SlideShowWindow { get; private set; }
        /// <summary>
        /// Owns the STA thread and dispatcher on which slide processing is created, synced and
        /// stopped. It is null before RegisterWebViewService and after EndSlideShow.
        /// </summary>
        private Calvodor2.PowerPoint.Helpers.STAHelper _staHelper;


        /// <summary>
        /// Initializes a new instance of the <see cref="SlideManagerService"/> class.
        /// </summary>
        public SlideManagerService(Calvodor2.PowerPoint.Services.Interfaces.IActivityService activityService, IConfigService configService, ICalvoDorService calvoDorService, IInsertSlideService insertSlideService, IMessageBoxService messageBoxService, IShowWebViewService webViewService, string pptName)
        {
            // Using _pptName as the token means a message broadcast for another presentation never
            // reaches this instance. UploadedSlideInfoMessage is not registered here;
            // RegisterWebViewService registers it after slide processing is created.
            LogService.LogDebug("Ctor: SlideShowViewService()");
            _activityService = activityService;
            _configService = configService;
            _calvoDorService = calvoDorService;
            _insertSlideService = insertSlideService;
            _messageBoxService = messageBoxService;
            _mainWebViewService = webViewService;
            _pptName = pptName;
            Messenger.Default.Register<ResetActivityMessage>(this, _pptName, OnResetActivityMessageReceived);
            Messenger.Default.Register<InsertWhiteboardMessage>(this, _pptName, OnInsertWhiteboardMessageReceived);
            Messenger.Default.Register<InsertSlideMessage>(this, _pptName, OnInsertSlideMessageReceived);
            Messenger.Default.Register<InsertAiQuizSlideMessage>(this, _pptName, OnInsertAiQuizSlideMessageReceived);
            Messenger.Default.Register<InsertBrowserPageAsSlideMessage>(this, _pptName, OnInsertBrowserPageAsSlideMessageReceived);
            Messenger.Default.Register<StartSlideshowAgainMessage>(this, _pptName, OnStartSlideshowAgainMessageReceived);
            Messenger.Default.Register<ReconnectPresenterMessage>(this, _pptName, OnReconnectPresenterMessageReceived);
            Messenger.Default.Register<BackToActivityMessage>(this, _pptName, OnBackToActivityMessageReceived);
            Messenger.Default.Register<NavigateToActivitySlideMessage>(this, _pptName, OnNavigateToActivitySlideMessageReceived);
        }

        /// <summary>
        /// Passes each uploaded slide's info to slide processing. The message is ignored while no
        /// processing service exists.
        /// </summary>
        private void OnUploadedSlideInfoMessageReceived(UploadedSlideInfoMessage obj)
        {
            LogService.LogDebug("OnUploadedSlideInfoMessageReceived");
            if (_slideProcessingService == null)
            {
                return;
            }
            _slideProcessingService.AddSlideInfo(obj.Info);
        }

        private void OnResetActivityMessageReceived(ResetActivityMessage obj)
        {
            LogService.LogDebug("OnResetActivityMessageReceived");
            // Only the activity currently shown is reset. Both of its IDs are cleared, and the
            // activity is saved with both UpdateActivity flags set.
            if (_currentActivity != null && _currentActivity.ActivityBase.ActivityId == obj.ActivityId)
            {
                _currentActivity.ActivityId = null;
                _currentActivity.ActivityBase.ActivityId = null;
                _activityService.UpdateActivity(_currentActivity, _currentSlide, true, true);
            }


        }

        private void OnInsertWhiteboardMessageReceived(InsertWhiteboardMessage insertWhiteboardMessage)
        {
            // The whiteboard insert runs inside ComSafeExecutor. When it fails, the fallback
            // delegate sets success to false, so the failure is logged as a warning rather than
            // thrown. COM exceptions that still escape are logged at debug level, and any other
            // exception is logged as an error.
            try
            {
                // Safe execution with retry and cleanup
                bool success = true;
                ComSafeExecutor.Execute(() =>
                {
                    InsertWhiteboardAsSlide(insertWhiteboardMessage.EncodedImage);
                }, () => { success = false; }, "InsertWhiteboardAsSlide (OnInsertWhiteboardMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                
                if (!success)
                {
                    LogService.LogWarning("InsertWhiteboardAsSlide failed after retries. Skipping insertion.");
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                LogService.LogDebug(comEx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to insert whiteboard as slide.", ex, "OnInsertWhiteboardMessageReceived", PptMode.SlideShow, CpModule.SlideShow);
            }

        }

        /// <summary>
        /// This is an async void Messenger callback, so the try block is what keeps exceptions from
        /// leaving the method.
        /// </summary>
        private async void OnInsertSlideMessageReceived(InsertSlideMessage insertSlideMessage)
        {
            try
            {
                bool success = true;
                // Execute<Task> returns the task of the async lambda. Awaiting it keeps
                // InsertAsSlide's own awaits, such as the web view snapshot, inside this try
                // block.
                await ComSafeExecutor.Execute<Task>(async () =>
                {
                    await InsertAsSlide(insertSlideMessage.Data);
                }, () => { success = false; return Task.CompletedTask; }, "InsertAsSlide (OnInsertSlideMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                
                if (!success)
                {
                    LogService.LogWarning("InsertAsSlide failed after retries. Skipping insertion.");
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                LogService.LogDebug(comEx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }

        }
        private void OnInsertAiQuizSlideMessageReceived(InsertAiQuizSlideMessage obj)
        {
            LogService.LogDebug("OnInsertAiQuizSlideMessageReceived");
            try {
                // A handler can run before the window is known, so the active slide show window is
                // fetched first. Without one, nothing is inserted.
                if (SlideShowWindow == null) {
                    LogService.LogDebug("Wn is null. Retrive from active presentation");
                    SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                    
                    if (SlideShowWindow == null) {
                        LogService.LogWarning("GetActiveSlideShowWindow failed. Skipping AiQuiz insertion.");
                        return;
                    }
                }

                int index;
                try {
                    // The new slide goes one past the slide on screen: showing slide 3 gives index
                    // 4, so the quiz follows the current slide. The fallback returns -1, which no
                    // real position can be, so -1 means the read failed.
                    index = ComSafeExecutor.Execute<int>(() => SlideShowWindow.View.Slide.SlideIndex + 1, () => -1, "View.Slide.SlideIndex (OnInsertAiQuizSlideMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                    if (index == -1) {
                        LogService.LogWarning("Failed to get slide index. Skipping AiQuiz insertion.");
                        return;
                    }
                } catch (System.Runtime.InteropServices.COMException comEx) {
                    LogService.LogDebug(comEx.ToString());
                    LogService.LogDebug("Retrive index from active window via Application object");
                    SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                    
                    if (SlideShowWindow == null) {
                        LogService.LogWarning("GetActiveSlideShowWindow failed in catch. Skipping AiQuiz insertion.");
                        return;
                    }
                    
                    index = ComSafeExecutor.Execute<int>(() => SlideShowWindow.View.Slide.SlideIndex + 1, () => -1, "View.Slide.SlideIndex (OnInsertAiQuizSlideMessageReceived, catch)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                    if (index == -1) {
                        LogService.LogWarning("Failed to get slide index in catch. Skipping AiQuiz insertion.");
                        return;
                    }
                }

                // The message data is the JSON form of the quiz slide description. It is passed
                // as-is to the insert service.
                InsertAiQuizSlideInfo aiQuizSlideInfo = JsonConvert.DeserializeObject<InsertAiQuizSlideInfo>(obj.Data);

                // Safe execution with retry and cleanup
                bool success = true;
                ComSafeExecutor.Execute(() =>
                {
                    _insertSlideService.InsertSlide(aiQuizSlideInfo, SlideShowWindow.Presentation, index, SlideShowWindow.View);
                }, () => { success = false; }, "InsertSlide (OnInsertAiQuizSlideMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                
                if (!success)
                {
                    LogService.LogWarning("InsertSlide for AiQuiz failed after retries. Skipping insertion.");
                    return;
                }
                // Picks the activity type from the question type: FIB gives FillinBlanks,
                // ShortAnswer gives ShortAnswers, and anything else stays MultipleChoice.
                CalvoDor2.Controls.Enums.ActivityType activityType = CalvoDor2.Controls.Enums.ActivityType.MultipleChoice;
                if (aiQuizSlideInfo.QuestionType == QuestionType.FIB)
                {
                    activityType = CalvoDor2.Controls.Enums.ActivityType.FillinBlanks;
                }
                else if (aiQuizSlideInfo.QuestionType == QuestionType.ShortAnswer)
                {
                    activityType = CalvoDor2.Controls.Enums.ActivityType.ShortAnswers;
                }

                // Only after the slide is in does an InsertActivityMessage for this presentation
                // ask for the matching activity to be added. It is flagged as happening during the
                // show.
                InsertActivityMessage insertActivity = new InsertActivityMessage()
                { 
                    Type = activityType,
                    IsDuringSlideShow = true
                };
                MessengerHelper.BroadcastMessage(insertActivity, _pptName);
            }
            catch (System.Runtime.InteropServices.COMException comEx) {
                LogService.LogDebug(comEx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to insert Ai Quiz as slide", ex, "OnInsertAiQuizSlideMessageReceived", PptMode.SlideShow, CpModule.SlideShow);
            }
        }

        private void OnInsertBrowserPageAsSlideMessageReceived(InsertBrowserPageAsSlideMessage obj)
        {
            try
            {
                LogService.LogDebug("OnInsertBrowserPageAsSlideMessageReceived");
                // Same window lookup as the quiz handler. Without a slide show window the browser
                // page is dropped.
                if (SlideShowWindow == null)
                {
                    LogService.LogDebug("Wn is null. Retrive from active presentation");
                    SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                    
                    if (SlideShowWindow == null)
                    {
                        LogService.LogWarning("GetActiveSlideShowWindow failed. Skipping browser page insertion.");
                        return;
                    }
                }

                // The page must already be saved as an image file at this path. Without the file,
                // nothing is inserted.
                string path = obj.Path;
                if (!System.IO.File.Exists(path))
                {
                    LogService.LogDebug("Unable to insert as slide as file not found. " + path);
                    return;
                }
                // Browser pages become slides with no activity type, titled with the translated
                // browser label.
                InsertActivityAsSlideInfo insertActivityAsSlideInfo = new InsertActivityAsSlideInfo();
                insertActivityAsSlideInfo.ActivityType = ActivityType.NONE;
                insertActivityAsSlideInfo.Title = TranslationHelper.Translate("lang_new.lbl_browser");

                int index;
                if (SlideShowWindow == null)
                {
                    index = PowerpointUtility.GetCurrentSlideIdx() + 1;
                    if (index == -1)
                    {
                        LogService.LogWarning("GetCurrentSlideIdx failed. Skipping browser page insertion.");
                        return;
                    }

                    Presentation presentation = PptComSafe.GetActivePresentationSafe();
                    View view = ComSafeExecutor.Execute<View>(() => Globals.ThisAddIn.Application.ActiveWindow.View, () => null, "ActiveWindow.View (OnInsertBrowserPageAsSlideMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                    
                    if (presentation == null || view == null)
                    {
                        LogService.LogWarning("ActivePresentation or ActiveWindow.View failed. Skipping browser page insertion.");
                        return;
                    }

                    // Safe execution with retry and cleanup
                    bool success = true;
                    ComSafeExecutor.Execute(() =>
                    {
                        _insertSlideService.InsertSlide(insertActivityAsSlideInfo, presentation, index, view, path);
                    }, () => { success = false; }, "InsertSlide (OnInsertBrowserPageAsSlideMessageReceived, edit mode)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                    
                    if (!success)
                    {
                        LogService.LogWarning("InsertSlide for browser page failed after retries (edit mode). Skipping insertion.");
                        return;
                    }
                }
                else
                {
                    // Same index rule as the quiz handler: one past the current slide, -1 for a
                    // failed read, and one retry with a freshly fetched window after a COM error.
                    try
                    {
                        index = ComSafeExecutor.Execute<int>(() => SlideShowWindow.View.Slide.SlideIndex + 1, () => -1, "View.Slide.SlideIndex (OnInsertBrowserPageAsSlideMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                        if (index == -1)
                        {
                            LogService.LogWarning("Failed to get slide index. Skipping browser page insertion.");
                            return;
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        LogService.LogDebug(ex.ToString());
                        LogService.LogDebug("Retrive index from active window via Application object");
                        SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                        
                        if (SlideShowWindow == null)
                        {
                            LogService.LogWarning("GetActiveSlideShowWindow failed in catch. Skipping browser page insertion.");
                            return;
                        }
                        
                        index = ComSafeExecutor.Execute<int>(() => SlideShowWindow.View.Slide.SlideIndex + 1, () => -1, "View.Slide.SlideIndex (OnInsertBrowserPageAsSlideMessageReceived, catch)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                        if (index == -1)
                        {
                            LogService.LogWarning("Failed to get slide index in catch. Skipping browser page insertion.");
                            return;
                        }
                    }
                    
                    // Safe execution with retry and cleanup
                    bool success = true;
                    ComSafeExecutor.Execute(() =>
                    {
                        _insertSlideService.InsertSlide(insertActivityAsSlideInfo, SlideShowWindow.Presentation, index, SlideShowWindow.View, path);
                    }, () => { success = false; }, "InsertSlide (OnInsertBrowserPageAsSlideMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200, null);
                    
                    if (!success)
                    {
                        LogService.LogWarning("InsertSlide for browser page failed after retries. Skipping insertion.");
                        return;
                    }
                }
                // The image file is removed only after a successful insert. Early returns leave it
                // on disk, and a failed delete is logged and ignored.
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogDebug(ex.ToString());
                }

            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                LogService.LogDebug(comEx.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to insert browser page as slide", ex, "OnInsertBrowserPageAsSlideMessageReceived", PptMode.SlideShow, CpModule.SlideShow);
            }
        }

        private void OnBackToActivityMessageReceived(BackToActivityMessage backToActivityMessage)
        {

            // Serialises the current activity and asks the slide show web view to toggle it again.
            // This relies on RegisterWebViewService having set _showWebviewService.
            LogService.LogDebug("OnBackToActivityMessageReceived");
            string d = ActivityManager.Instance.ToJson(_currentActivity);
            RootPayload payload = new RootPayload()
            {
                Type = PayloadStatus.RE_TOGGLE_ACTIVITY,
                Data = d
            };
            _showWebviewService.PostWebMessage(payload);
        }

        private void OnNavigateToActivitySlideMessageReceived(NavigateToActivitySlideMessage navigateToActivitySlideMessage)
        {
            NavigateToActivity(navigateToActivitySlideMessage.ActivityId);
        }

        private void OnStartSlideshowAgainMessageReceived(StartSlideshowAgainMessage startSlideshowAgainMessage)
        {
            // The backend is resolved from SimpleIoc on each message. It is called only while a
            // slide show window is known; otherwise the message has no effect.
            ISlideShowBackendService backendService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ISlideShowBackendService>();
            if (SlideShowWindow != null)
            {
                int slideCount = ComSafeExecutor.Execute<int>(() => SlideShowWindow.Presentation.Slides.Count, () => 0, "Presentation.Slides.Count (OnStartSlideshowAgainMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                    () => SlideShowWindow?.Presentation?.Slides != null);
                
                // A slide count that cannot be read arrives as the fallback 0. It is still passed
                // to the backend, after a warning, together with the audience slide viewer
                // setting.
                if (slideCount == 0)
                {
                    LogService.LogWarning("Failed to get slide count for slideshow restart. Starting with empty presentation.");
                }
                
                backendService.StartSlideShow(slideCount, _configService.GetConfig().UserInfo.WebviewSettings.IsShowAudienceSlideViewer, true);
            }
        }

        private void OnReconnectPresenterMessageReceived(ReconnectPresenterMessage obj)
        {
            // Same flow as restarting the show, but the backend is asked to reconnect the
            // presenter, using the slide count and the audience slide viewer setting.
            ISlideShowBackendService backendService = SimpleIoc.Default.GetInstance<ISlideShowBackendService>();
            if (SlideShowWindow != null)
            {
                int slideCount = ComSafeExecutor.Execute<int>(() => SlideShowWindow.Presentation.Slides.Count, () => 0, "Presentation.Slides.Count (OnReconnectPresenterMessageReceived)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                    () => SlideShowWindow?.Presentation?.Slides != null);
                
                if (slideCount == 0)
                {
                    LogService.LogWarning("Failed to get slide count for presenter reconnection. Reconnecting with empty presentation.");
                }
                
                backendService.ReConnectPresenter(slideCount, _configService.GetConfig().UserInfo.WebviewSettings.IsShowAudienceSlideViewer);
            }
        }
        public void SetSlideShowOverlaysService(SlideShowOverlaysService slideShowOverlaysService)
        {
            // Gives this instance the overlays service that UpdateView uses to show the toolbar
            // and activity view.
            LogService.LogDebug("SetSlideShowOverlaysService");
            _slideShowOverlaysService = slideShowOverlaysService;
        }
        public void RegisterWebViewService(IShowWebViewService showWebviewService, PptEventsWrapper wrapper, SlideShowWindow wn)
        {
            // Stores the web view and window, then queues creation of SlideProcessingService on a
            // new STA dispatcher. BeginInvoke returns at once, so _slideProcessingService may
            // still be null when this method returns. Sync and EndSlideShow reach the service
            // through the same dispatcher, which runs queued work in order.
            LogService.LogDebug("RegisterWebViewService");
            _showWebviewService = showWebviewService;
            SlideShowWindow = wn;

            // The application object is read on the calling thread and captured for the work
            // queued on the STA dispatcher.
            var application = Globals.ThisAddIn.Application;

            _staHelper = new STAHelper();
            _staHelper.Setup("SlideProcessingSTA");
            _staHelper.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The events wrapper is cast to EApplication_Event and handed to slide processing
                // together with the STA dispatcher it runs on.
                _slideProcessingService = new SlideProcessingService(application, _configService, (EApplication_Event)wrapper, _staHelper.Dispatcher);
                _slideProcessingService.RegisterWebViewService(showWebviewService);
                // Uploaded slide info is listened for only once the processing service exists to
                // receive it.
                Messenger.Default.Register<UploadedSlideInfoMessage>(this, _pptName, OnUploadedSlideInfoMessageReceived);
            }));
        }

        private void RestartActivity(object sender, RestartActivityMessage e)
        {
            // Handler for ActivityManager.RestartActivity, attached in SlideShowBegin. It uses the
            // current activity when the IDs match and searches the presentation only otherwise.
            LogService.LogDebug("RestartActivity");
            Activity activity = null;
            Slide slide = null;
            if (e.ActivityId == _currentActivity?.ActivityBase.ActivityId)
            {
                activity = _currentActivity;
                slide = _currentSlide;
            }
            if (activity == null)
            {
                // The presentation's slides are read through ComSafeExecutor. A null result ends
                // the restart with a warning.
                var slides = ComSafeExecutor.Execute<Slides>(() => Globals.ThisAddIn.Application.ActivePresentation.Slides, () => null, "SlideManagerService.RestartActivity.GetSlides", PptMode.SlideShow, CpModule.Activity, 3, 100,
                    () => Globals.ThisAddIn?.Application?.ActivePresentation != null);
                
                if (slides == null)
                {
                    LogService.LogWarning("Unable to access presentation slides for activity restart");
                    return;
                }
                
                // Finds the slide whose activity has this activity ID. When no slide matches,
                // activity stays null and nothing changes.
                var pair = slides.GetSlideAndActivityByActivityId(e.ActivityId);
                activity = pair.Item1;
                slide = pair.Item2;
            }

            if (activity != null)
            {
                // The restarted activity takes the new ID in ActivityBase and has ActivityId
                // cleared. RestartedActivity records it on ActivityManager before the slide is
                // saved.
                activity.ActivityId = null;
                activity.ActivityBase.ActivityId = e.RestartActivityId;
                ActivityManager.Instance.RestartedActivity = activity.ActivityBase;
                _activityService.UpdateActivity(activity, slide);
            }
        }



        private void CloseSubmission(object sender, CloseSubmissionMessage e)
        {
            // Handler for ActivityManager.CloseSubmission, attached in SlideShowBegin. It finds
            // the activity like RestartActivity does, but searches the slides by base activity ID.
            LogService.LogDebug("CloseSubmission");
            Activity activity = null;
            Slide slide = null;
            if (e.ActivityId == _currentActivity?.ActivityBase.ActivityId)
            {
                activity = _currentActivity;
                slide = _currentSlide;
            }


            if (activity == null)
            {
                var slides = ComSafeExecutor.Execute<Slides>(() => Globals.ThisAddIn.Application.ActivePresentation.Slides, () => null, "SlideManagerService.CloseSubmission.GetSlides", PptMode.SlideShow, CpModule.Activity, 3, 100,
                    () => Globals.ThisAddIn?.Application?.ActivePresentation != null);
                
                if (slides == null)
                {
                    LogService.LogWarning("Unable to access presentation slides for submission close");
                    return;
                }
                
                var pair = slides.GetSlideAndActivityByBaseActivityId(e.ActivityId);
                activity = pair.Item1;
                slide = pair.Item2;
            }

            if (activity != null)
            {
                // With no responses, the ID moves from ActivityBase.ActivityId to ActivityId. This
                // also leaves the base ID null, so the image upload below is skipped.
                if (!e.HasResponses)
                {
                    activity.ActivityId = e.ActivityId;
                    activity.ActivityBase.ActivityId = null;
                }
                // With responses, the slide image is uploaded against the activity ID when slide
                // processing has one. An empty or missing image skips the upload.
                if (activity.ActivityBase.ActivityId != null)
                {
                    string image = _slideProcessingService?.GetSlideImage(slide.SlideID);
                    if (!string.IsNullOrEmpty(image)) {
                        UploadSlide(activity.ActivityBase.ActivityId, image);
                    }
                }
                // The activity is saved with both flags set, whether or not an image was sent.
                _activityService.UpdateActivity(activity, slide, true, true);
            }
        }



        internal void SlideShowBegin()
        {
            // Detaching from the previous activity before clearing it stops an activity from an
            // earlier show from calling currentActivity_ActivityUpdated.
            if (_currentActivity != null)
            {
                _currentActivity.ActivityUpdated -= currentActivity_ActivityUpdated;
            }
            _currentActivity = null;
            _currentSlide = null;
            try
            {
                // Removing before adding leaves exactly one subscription per handler, even when
                // SlideShowBegin runs for several shows on the same instance.
                ActivityManager.Instance.CloseSubmission -= CloseSubmission;
                ActivityManager.Instance.RestartActivity -= RestartActivity;
                ActivityManager.Instance.CloseSubmission += CloseSubmission;
                ActivityManager.Instance.RestartActivity += RestartActivity;
                // SlideShowMessage is broadcast without a token, to every listener.
                // ResetControlsMessage goes only to this presentation.
                MessengerHelper.BroadcastMessage(new SlideShowMessage());
                MessengerHelper.BroadcastMessage(new ResetControlsMessage(), _pptName);
                try
                {
                    // Lock failures are swallowed, so they never stop the show start that follows.
                    LockIfBasicUser();
                }
                catch
                {
                }
                // Clears the swap-shape entries of every presentation, not only this one.
                PresentationStatus.SwapShapes.Clear();
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to broadcast slideshow beging message", ex, "SlideShowBegin", PptMode.SlideShow, CpModule.General);
            }
        }

        private void LockIfBasicUser()
        {
            // Resets activity locks at the start of a show. Every locked activity is unlocked
            // first. For Basic plan users, some activities are then locked again, and each change
            // is saved with UpdateActivity.
            LogService.LogDebug("LockIfBasicUser");
            // Use safe property access to prevent RPC faults during rapid slide navigation
            Presentation presentation = PptComSafe.GetActivePresentationSafe();
            var slidesCollection = ComSafeExecutor.Execute<IEnumerable<Slide>>(() => presentation?.Slides?.OfType<Slide>(), () => null, "Presentation.Slides (LockIfBasicUser)", PptMode.SlideShow, CpModule.General, 1, 200,
                () => presentation != null);
            
            if (slidesCollection == null)
            {
                LogService.LogWarning("Failed to access presentation slides for user locking. Skipping lock operation.");
                return;
            }
            
            // Only slides carrying an activity button take part, kept in presentation order. That
            // order decides which activities count among the first five.
            var list = slidesCollection.Where(t => t.GetActivityButton() != null)?.ToList();
            if (list?.Count > 0)
            {


                foreach (var slide in list)
                {
                    var activity = slide.GetActivityButton().GetActivity();
                    if (activity.IsLocked == true)
                    {
                        activity.IsLocked = false;
                        _activityService.UpdateActivity(activity, slide);
                    }
                }
                Config config = _configService.GetConfig();
                var user = config.UserInfo?.User;

                // For a Basic plan, FIB, audio record and video upload activities are locked
                // wherever they sit, then every activity after the first five. Example: with 8
                // activity slides where the second is FIB, list entries 2, 6, 7 and 8 end up
                // locked. When the user info has no user, nothing is locked.
                if (user != null && user.UserSubscription.PlanType == PlanType.Basic)
                {
                    
                    foreach (var slide in list.Where(t => t.GetActivityButton().GetActivity().ActivityType == ActivityType.FIB || t.GetActivityButton().GetActivity().ActivityType == ActivityType.AUDIO_RECORD || t.GetActivityButton().GetActivity().ActivityType == ActivityType.VIDEO_UPLOAD).ToList())
                    {
                        var activity = slide.GetActivityButton().GetActivity();
                        activity.IsLocked = true;
                        _activityService.UpdateActivity(activity, slide);
                    }
                    LogService.LogDebug("Basic user, so just enabling first 5 activities and locking all others");

                    foreach (var slide in list.Skip(5))
                    {
                        var activity = slide.GetActivityButton().GetActivity();
                        activity.IsLocked = true;
                        _activityService.UpdateActivity(activity, slide);
                    }
                }

            }
        }

        internal void HideActivityButtons()
        {
            // Hands the slides of the active presentation to the HideActivityButtons extension.
            // When there is no active presentation, it logs and does nothing.
            LogService.LogDebug("HideActivityButtons");
            
            var presentation = PptComSafe.GetActivePresentationSafe();
            var slides = presentation?.Slides;
            
            if (slides == null)
            {
                LogService.LogWarning("ActivePresentation.Slides failed. Skipping HideActivityButtons.");
                return;
            }
            
            slides.HideActivityButtons();
        }

        internal void Sync()
        {
            // Queues a sync on the slide processing thread and returns without waiting. Nothing
            // happens when no STA helper exists, such as before RegisterWebViewService or after
            // EndSlideShow.
            _staHelper?.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool success = true;
                ComSafeExecutor.Execute(() =>
                {
                    _slideProcessingService.Sync();
                }, () => { success = false; }, "_slideProcessingService.Sync (Sync)", PptMode.SlideShow, CpModule.General, 1, 200, null);
                
                if (!success)
                {
                    LogService.LogWarning("_slideProcessingService.Sync failed after retries. Skipping sync.");
                }
            }));
        }

        internal async Task EndSlideShow(Presentation presentation)
        {
            // Cleans up when a show ends: it stops slide processing, resets status flags, restores
            // the activity buttons on every slide, clears shared show state and hides the web
            // view.
            LogService.LogDebug("EndSlideShow");

            if (_staHelper != null)
            {
                try
                {
                    // StopProcessing and the unregister run on the STA thread and are awaited
                    // before the dispatcher shuts down, so the service stops on its own thread
                    // before that thread ends.
                    var shutdownTask = _staHelper?.Dispatcher.InvokeAsync(() =>
                    {
                        _slideProcessingService.StopProcessing();
                        Messenger.Default.Unregister<UploadedSlideInfoMessage>(this, _pptName, OnUploadedSlideInfoMessageReceived);
                    });
                    await shutdownTask.Task;

                    LogService.LogDebug("ProcessingSlideSTA shutdown invoke");
                    _staHelper.Dispatcher.InvokeShutdown();
                    // Setting the helper to null turns later Sync calls into no-ops and keeps a
                    // second EndSlideShow from shutting the dispatcher down again.
                    _staHelper = null;
                }
                catch (Exception ex)
                {
                    LogService.LogDebug(ex.ToString());
                }
            }

            // These flags are reset before any presentation access, so they are cleared even when
            // the cleanup below returns early.
            PresentationStatus.IsInSlideShow = false;
            ActivityManager.Instance.IsActivityInProgress = false;

            Dictionary<int, SwapShapeData> map = null;
            
            try
            {
                // FullName is the key into SwapShapes. An empty name ends the method here,
                // skipping the button cleanup and the state reset below. After a COM error, the
                // active presentation is used instead.
                if (string.IsNullOrEmpty(PptComSafe.GetPresentationFullNameSafe(presentation, "EndSlideShow")))
                {
                    LogService.LogWarning("Presentation.FullName failed. Skipping cleanup.");
                    return;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                try
                {
                    presentation = PptComSafe.GetActivePresentationSafe();
                    if (presentation == null)
                    {
                        LogService.LogWarning("GetActivePresentation failed. Skipping cleanup.");
                        return;
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    LogService.LogDebug("EndSlideShow-->" + e.ToString());
                    return;
                }

            }

            // The swap map for this presentation is keyed by slide ID. It holds the shape,
            // activity and image to restore for each swapped slide.
            if (PresentationStatus.SwapShapes.ContainsKey(presentation.FullName))
            {
                map = PresentationStatus.SwapShapes[presentation.FullName];
            }
            var slidesCollection = ComSafeExecutor.Execute<Slides>(() => presentation.Slides, () => null, "Presentation.Slides (EndSlideShow)", PptMode.SlideShow, CpModule.General, 1, 200, null);
            if (slidesCollection == null)
            {
                return;
            }
            // For each slide, a recorded swap is undone first. Then the activity button is made
            // visible, its activity unlocked and the button redrawn with the image for the
            // unlocked state.
            foreach (Slide slide in slidesCollection)
            {
                if (map != null && map.ContainsKey(slide.SlideID))
                {
                    SwapShapeData data = map[slide.SlideID];
                    _activityService.SwapShape(slide, data.ActiveShape, data.Activity, data.ActivityImage);
                }
                var starterShape = slide.GetActivityButton();
                if (starterShape != null)
                {
                    try
                    {
                        ComSafeExecutor.Execute(() => { starterShape.Visible = Office.MsoTriState.msoCTrue; },
                            () => { LogService.LogWarning("activityButton.Visible set failed (COM error). Skipping button."); },
                            "activityButton.Visible (EndSlideShow)", PptMode.SlideShow, CpModule.General, 1, 200, null);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        LogService.LogDebug(ex.ToString());
                    }


                    var activity = starterShape.GetActivity();
                    // A button whose activity can't be read is left as it is.
                    if (activity == null) continue;
                    activity.IsLocked = false;
                    var imgPath = ActivityManager.Instance.GetImageFullPath(activity.ActivityType, activity.ActivityBase.ActivityId, activity.IsLocked, activity.IsQuizMode);
                    _activityService.SwapShape(slide, starterShape, activity, imgPath);
                }
            }
            // The map is emptied but stays in SwapShapes under the presentation's name.
            if (PresentationStatus.SwapShapes.ContainsKey(presentation.FullName))
            {
                PresentationStatus.SwapShapes[presentation.FullName].Clear();
            }

            SlideShowWindow = null;
            MessengerHelper.BroadcastMessage(new SlideShowMessage());
            // The current activity moves into the _temp fields without losing its ActivityUpdated
            // subscription. Updates that arrive after the show therefore still reach the _temp
            // branch of currentActivity_ActivityUpdated.
            _tempActivity = _currentActivity;
            _tempSlide = _currentSlide;
            _currentActivity = null;
            _currentSlide = null;

            // Only the slide show web view is hidden. The main web view passed to the constructor
            // is left as it is.
            _showWebviewService?.HideWebView();
        }

        internal Activity GetTaskpaneActivity(Slide slide)
        {
            // Returns the activity behind a slide's button and makes it the current activity. It
            // returns null when the slide has no button or the button yields no activity.
            var activityButton = slide.GetActivityButton();
            if (activityButton == null)
            {
                return null;
            }
            
            // The fallback is msoCTrue, so a failed read counts as visible and no write is
            // attempted. Only an explicit msoFalse makes the button visible again.
            var visibility = ComSafeExecutor.Execute<Office.MsoTriState>(() => activityButton.Visible, () => Office.MsoTriState.msoCTrue, "Shape.Visible (GetTaskpaneActivity)", PptMode.SlideShow, CpModule.General, 1, 200,
                () => activityButton != null);
            
            if (visibility == Office.MsoTriState.msoFalse)
            {
                bool visibilitySet = ComSafeExecutor.Execute<bool>(() => { activityButton.Visible = Office.MsoTriState.msoCTrue; return true; }, () => false,
                    "Shape.Visible.Set (GetTaskpaneActivity)", PptMode.SlideShow, CpModule.General, 1, 200,
                    () => activityButton != null);
                
                if (!visibilitySet)
                {
                    LogService.LogWarning("Failed to set activity button visibility. Continuing with current state.");
                }
            }

            // The button is made visible before the activity is read. An activity that cannot be
            // read leaves the current activity unchanged.
            Activity activity = activityButton.GetActivity();
            if (activity == null)
            {
                return null;
            }

            SetCurrentActivityAndSlide(activity, slide);
            return activity;
        }

        public void SetCurrentActivityAndSlide(Activity activity, Slide slide)
        {
            // The old activity is unsubscribed before the swap, so a replaced activity no longer
            // reaches the handler. The activity passed in must not be null, because the
            // subscription is added to it unconditionally.
            if (_currentActivity != null)
            {
                _currentActivity.ActivityUpdated -= currentActivity_ActivityUpdated;
                _currentActivity = null;

            }

            if (_currentSlide != null)
            {
                _currentSlide = null;
            }

            _currentSlide = slide;
            _currentActivity = activity;
            _currentActivity.ActivityUpdated += currentActivity_ActivityUpdated;
        }

        private void currentActivity_ActivityUpdated(object sender, ActivityUpdateEvent e)
        {
            // Closing a submission uploads the slide image when the activity has a server ID.
            // Quiz-mode activities also resend the quiz summary. The save at the end of the method
            // still runs.
            if (e.IsSubmissionClosed)
            {
                if (_currentActivity?.ActivityBase.ActivityId != null)
                {
                    // A cached image is uploaded at once. An empty result triggers a single
                    // delayed retry on a background thread.
                    string image = _slideProcessingService.GetSlideImage(_currentSlide.SlideID);
                    if (!string.IsNullOrEmpty(image)) {
                        // Image already available, upload immediately
                        UploadSlide(_currentActivity.ActivityBase.ActivityId, image);
                    } else {
                        // Image not yet available, try fallback generation
                        LogService.LogDebug($"[SLIDE_UPLOAD] Slide image not ready for slide {_currentSlide?.SlideID}, attempting fallback generation");
                        // The retry runs in the background after 500 ms, with the slide and the
                        // activity of the time of the event.
                        var slideId = _currentSlide.SlideID;
                        var activityId = _currentActivity.ActivityBase.ActivityId;
                        _ = Task.Run(async () => {
                            try {
                                LogService.LogDebug($"[SLIDE_UPLOAD] Starting fallback image generation for slide: {_currentSlide?.SlideID}");
                                // Small delay to allow any pending exports to complete
                                await Task.Delay(500);
                                // One retry only. If the image is still missing, the activity
                                // stays saved but no slide image is sent.
                                string fallbackImage = _slideProcessingService.GetSlideImage(slideId);
                                if (!string.IsNullOrEmpty(fallbackImage)) {
                                    LogService.LogDebug($"[SLIDE_UPLOAD] Fallback image generated successfully for slide: {_currentSlide?.SlideID}");
                                    UploadSlide(activityId, fallbackImage);
                                    LogService.LogDebug($"[SLIDE_UPLOAD] Fallback slide image uploaded successfully for slide: {_currentSlide?.SlideID}");
                                } else {
                                    LogService.LogDebug($"[SLIDE_UPLOAD] No slide image available for slide {_currentSlide?.SlideID} - activity submitted without slide context");
                                }
                            } catch (Exception ex) {
                                LogService.LogDebug($"[SLIDE_UPLOAD] Fallback slide image upload failed for slide {_currentSlide?.SlideID}: {ex.Message}");
                            }
                        });
                    }
                }

                // A closed quiz-mode submission refreshes the quiz summary in the slide show web
                // view.
                if (_currentActivity != null && _currentActivity.IsQuizMode)
                {
                    SendQuizSummaryProps();
                }

            }

            // This path is taken only after EndSlideShow, when _currentActivity is null but the
            // last activity was kept in _tempActivity. It saves that activity; once its submission
            // has closed it also detaches the handler and clears the _temp fields.
            if (_currentActivity == null && _tempActivity != null)
            {
                _activityService.UpdateActivity(_tempActivity, _tempSlide, e.Action == ActivityUpdateAction.Both || e.IsSubmissionClosed, e.IsSubmissionClosed);
                if (e.IsSubmissionClosed)
                {
                    _tempActivity.ActivityUpdated -= currentActivity_ActivityUpdated;
                    _tempActivity = null;
                    _tempSlide = null;
                }
                return;
            }

            // Only shape-side changes to an activity that already has a server ID are forwarded. A
            // CorrectValue change posts a type-specific update to the main web view: points,
            // correct answers and ID for multiple choice, the blank answers for FIB, and the
            // grading instructions for short answer. Other types post nothing.
            if (e.Action == ActivityUpdateAction.PptShape && !string.IsNullOrEmpty(_currentActivity.ActivityBase.ActivityId))
            {
                if (e.PropertyName == ChangedProperty.CorrectValue)
                {
                    if (_currentActivity.ActivityType == ActivityType.MULTIPLE_CHOICE)
                    {
                        var multipleChoiceActivity = (_currentActivity.ActivityBase as CalvoDor2.Core.DTO.Activities.MultipleChoiceActivity);

                        var value = new
                        {
                            points = multipleChoiceActivity.CorrectPoints,
                            correctAnswer = multipleChoiceActivity.McCorrectAnswers,
                            dbActivityId = _currentActivity.ActivityBase.ActivityId
                        };

                        RootPayload payload = new RootPayload()
                        {
                            Type = PayloadStatus.UPDATE_MC_PROTOTYPE_CORRECT_ANSWER,
                            Data = ActivityManager.Instance.ToJson(value)
                        };
                        _mainWebViewService.PostWebMessage(payload);
                    }
                    else if (_currentActivity.ActivityType == ActivityType.FIB)
                    {
                        var value = new
                        {
                            fibAnswers = (_currentActivity.ActivityBase as CalvoDor2.Core.DTO.Activities.FillinBlanksActivity).CorrectAnswers,
                            dbActivityId = _currentActivity.ActivityBase.ActivityId
                        };

                        RootPayload payload = new RootPayload()
                        {
                            Type = PayloadStatus.UPDATE_FIB_PROTOTYPE_ANSWER,
                            Data = ActivityManager.Instance.ToJson(value)
                        };
                        _mainWebViewService.PostWebMessage(payload);
                    }
                    else if (_currentActivity.ActivityType == ActivityType.SHORT_ANSWER)
                    {
                        var value = new
                        {
                            gradingInstructions = (_currentActivity.ActivityBase as CalvoDor2.Core.DTO.Activities.ShortAnswerActivity).GradingInstructions,
                            dbActivityId = _currentActivity.ActivityBase.ActivityId
                        };

                        RootPayload payload = new RootPayload()
                        {
                            Type = PayloadStatus.UPDATE_SA_PROTOTYPE_GRADING_INSTRUCTIONS,
                            Data = ActivityManager.Instance.ToJson(value)
                        };
                        _mainWebViewService.PostWebMessage(payload);
                    }
                }
            }
            // Every update that reaches this line is saved. The third argument is true when the
            // action is Both or the submission closed, the fourth only when it closed. Example: an
            // unclosed PptShape update saves with false and false.
            _activityService.UpdateActivity(_currentActivity, _currentSlide, e.Action == ActivityUpdateAction.Both || e.IsSubmissionClosed, e.IsSubmissionClosed);

        }

        public void FocusSlideShowWin()
        {
            // Focus moves to the show window only when it is known, using its HWND and
            // User32.SetFocus. IntPtr.Zero, the fallback, marks a failed read.
            if (SlideShowWindow != null)
            {
                try
                {
                    IntPtr hWnd = ComSafeExecutor.Execute<IntPtr>(() => new IntPtr(SlideShowWindow.HWND), () => IntPtr.Zero, "SlideShowWindow.HWND (FocusSlideShowWin)", PptMode.SlideShow, CpModule.General, 1, 200,
                        () => SlideShowWindow != null);
                    
                    if (hWnd != IntPtr.Zero)
                    {
                        User32.SetFocus(hWnd);
                    }
                    else
                    {
                        LogService.LogWarning("Failed to get slideshow window handle. Skipping focus operation.");
                    }
                }
                catch
                {
                    LogService.LogDebug("Wn.HWND is null. Retrive from active presentation");
                    // Any exception from the first attempt fetches the window again from the
                    // active presentation and tries once more. A second failure is silent.
                    Presentation presentation = PptComSafe.GetActivePresentationSafe();
                    SlideShowWindow = presentation?.SlideShowWindow;
                    
                    if (SlideShowWindow != null)
                    {
                        IntPtr hWnd = ComSafeExecutor.Execute<IntPtr>(() => new IntPtr(SlideShowWindow.HWND), () => IntPtr.Zero, "SlideShowWindow.HWND (FocusSlideShowWin, catch)", PptMode.SlideShow, CpModule.General, 1, 200,
                            () => SlideShowWindow != null);
                        
                        if (hWnd != IntPtr.Zero)
                        {
                            User32.SetFocus(hWnd);
                        }
                    }
                }
            }
        }

        #region Private methods
        private void InsertWhiteboardAsSlide(string base64EncodedImage)
        {
            // Decodes the base64 image into the whiteboard image file, adds a new slide to the
            // show, tags it as a whiteboard and uses the file as its untiled background. It then
            // deletes the file and jumps to the new slide.
            LogService.LogDebug("InsertWhiteboardAsSlide");
            byte[] imageBytes = Convert.FromBase64String(base64EncodedImage);
            string fileName = Utility.GetWhiteboardImagePath();
            System.IO.File.WriteAllBytes(fileName, imageBytes);
            LogService.LogDebug("Adding slide now");
            if (SlideShowWindow == null)
            {
                LogService.LogDebug("Wn is null. Retrive from active presentation");
                SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
            }
            // If no slide is added, the method stops here. The image file written above is then
            // left on disk.
            var newSlide = PowerpointUtility.AddNewSlide(SlideShowWindow);

            if (newSlide == null)
            {
                return;
            }

            newSlide.AddWhitebaordTagMetadata();
            LogService.LogDebug("Whiteboard image path: " + fileName);
            newSlide.Background.Fill.UserTextured(fileName);
            newSlide.Background.Fill.TextureTile = Office.MsoTriState.msoFalse;

            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
            LogService.LogDebug(string.Format("Navigating to whiteboard slide: {0}", newSlide.SlideIndex));
            // The new slide's ID is added to NavigationNotification's ignored slides before the
            // show moves to it.
            NavigationNotification.AddIgnoredSlide(newSlide.SlideID);
            
            bool navigationSuccess = ComSafeExecutor.Execute<bool>(() => { SlideShowWindow.View.GotoSlide(newSlide.SlideIndex, Office.MsoTriState.msoTrue); return true; }, () => false, "View.GotoSlide (InsertWhiteboardAsSlide)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                () => SlideShowWindow?.View != null);
            
            if (!navigationSuccess)
            {
                LogService.LogWarning("Failed to navigate to whiteboard slide. User will remain on current slide.");
            }
        }

        private async Task InsertAsSlide(string data)
        {
            // Inserts the slide described by the JSON data one past the current slide. When the
            // description has a snapshot cropper, it first saves the web view as an image and
            // crops it.
            LogService.LogDebug("InsertAsSlide");
            if (SlideShowWindow == null)
            {
                LogService.LogDebug("Wn is null. Retrive from active presentation");
                SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
            }
            int index;
            try
            {
                // Fallback 1 marks a failed read. A real SlideIndex is at least 1, so a real
                // result is at least 2. After a failure, the slide goes in at position 1, at the
                // start of the deck.
                index = ComSafeExecutor.Execute<int>(() => SlideShowWindow.View.Slide.SlideIndex + 1, () => 1, "View.Slide.SlideIndex (InsertAsSlide)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                    () => SlideShowWindow?.View?.Slide != null);
                
                if (index == 1)
                {
                    LogService.LogWarning("Failed to get slide index. Using default index 1 for slide insertion.");
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                LogService.LogDebug(comEx.ToString());
                LogService.LogDebug("Retrive index from active window via Application object");
                SlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                
                index = ComSafeExecutor.Execute<int>(() => SlideShowWindow.View.Slide.SlideIndex + 1, () => 1, "View.Slide.SlideIndex (InsertAsSlide, catch)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                    () => SlideShowWindow?.View?.Slide != null);
                
                if (index == 1)
                {
                    LogService.LogWarning("Failed to get slide index in catch block. Using default index 1 for slide insertion.");
                }
            }

            LogService.LogDebug(string.Format("Inserting slide started: {0}", DateTime.UtcNow));
            InsertActivityAsSlideInfo slideInfo = JsonConvert.DeserializeObject<InsertActivityAsSlideInfo>(data);
            // A description without an activity type is inserted as a plain slide with type NONE.
            if (slideInfo.ActivityType == null)
            {
                slideInfo.ActivityType = ActivityType.NONE;
            }
            // Without a cropper, path stays empty and InsertSlide receives it as is. File.Exists
            // on an empty string is false, so the delete below is skipped.
            string path = "";
            if (slideInfo.SnapshotCropper != null)
            {
                path = Utility.GetInsertSlideImagePath();
                // If the web view snapshot file does not appear, a second attempt runs after one
                // second with a fresh path. If that also fails, the insert is abandoned with an
                // error.
                await _showWebviewService.SaveAsImage(path);
                if (!System.IO.File.Exists(path))
                {
                    await Task.Delay(1000);
                    path = Utility.GetInsertSlideImagePath();
                    await _showWebviewService.SaveAsImage(path);
                    if (!System.IO.File.Exists(path))
                    {
                        LogService.LogError("Unable to to save webivew page as image.", null, "InsertAsSlide", PptMode.SlideShow, CpModule.SlideShow);
                        return;
                    }
                }
                // The cropper is applied to the saved snapshot file before that file is passed to
                // InsertSlide.
                ImageHelper.CropBitmap(path, slideInfo.SnapshotCropper);
            }
            
            // Safe execution with retry and cleanup
            bool success = ComSafeExecutor.Execute<bool>(() =>
            {
                _insertSlideService.InsertSlide(slideInfo, SlideShowWindow.Presentation, index, SlideShowWindow.View, path);
                return true;
            }, () => false, "InsertSlide (InsertAsSlide)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                () => SlideShowWindow?.Presentation != null && SlideShowWindow?.View != null);
            
            // A failed insert returns before the cleanup below, so a snapshot file stays on disk.
            if (!success)
            {
                LogService.LogError("Failed to insert slide. Slide insertion operation was skipped to prevent app crash.", null, "InsertAsSlide", PptMode.SlideShow, CpModule.SlideShow);
                return;
            }
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
            LogService.LogDebug(string.Format("Inserting slide ended: {0}", DateTime.UtcNow));
        }


        internal void SendQuizSummaryProps()
        {
            // Builds the quiz summary from the active presentation and posts it to the slide show
            // web view. It is called on closed quiz-mode updates and by UpdateView.
            LogService.LogDebug("SendQuizSummaryProps");
            var summary = PptComSafe.GetActivePresentationSafe()?.GetQuizSummary();
            string data = ActivityManager.Instance.ToJson(summary);
            LogService.LogDebug("Posting quiz summary");
            RootPayload payload = new RootPayload()
            {
                Type = PayloadStatus.QUIZ_SUMMARY_PROPS,
                Data = data
            };
            _showWebviewService.PostWebMessage(payload);
        }

        private void UploadSlide(string activityId, string image)
        {
            // Sends the slide image at this path to the slide show web view as base64, tied to the
            // activity ID. Any failure, including a missing file, is logged as an error and not
            // thrown.
            LogService.LogDebug("UploadSlide: " + activityId);
            try
            {
                var data = new ActivityImage
                {
                    ActivityId = activityId,
                    SlideImage = Convert.ToBase64String(System.IO.File.ReadAllBytes(image))
                };
                string stringData = ActivityManager.Instance.ToJson(data);
                RootPayload payload = new RootPayload()
                {
                    Type = PayloadStatus.UPLOAD_SLIDE,
                    Data = stringData
                };
                _showWebviewService.PostWebMessage(payload);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to post upload slide message", ex, "UploadSlide", PptMode.SlideShow, CpModule.SlideShow);
            }
            
        }

        private void NavigateToActivity(string activityId)
        {
            // Jumps the running show to the slide holding the given activity. The presentation is
            // read from the stored window, so nothing happens while no show window is known.
            LogService.LogDebug("NavigateToActivity: " + activityId);
            var presentation = ComSafeExecutor.Execute<Presentation>(() => SlideShowWindow.Presentation, () => null, "SlideShowWindow.Presentation (NavigateToActivity)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                () => SlideShowWindow != null);
            
            if (presentation == null)
            {
                LogService.LogWarning("Failed to get presentation for activity navigation. Skipping navigation.");
                return;
            }
            
            // GetActivitySlideIndex returns -1 when no slide has this activity, and then no
            // navigation happens.
            int slideIndex = presentation.GetActivitySlideIndex(activityId);
            if (slideIndex > -1)
            {
                var view = ComSafeExecutor.Execute<SlideShowView>(() => SlideShowWindow.View, () => null, "SlideShowWindow.View (NavigateToActivity)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                    () => SlideShowWindow != null);
                
                if (view != null)
                {
                    bool navigationSuccess = ComSafeExecutor.Execute<bool>(() => { view.GotoSlide(slideIndex, Office.MsoTriState.msoTrue); return true; }, () => false,
                        "View.GotoSlide (NavigateToActivity)", PptMode.SlideShow, CpModule.SlideShow, 1, 200,
                        () => view != null);
                    
                    if (!navigationSuccess)
                    {
                        LogService.LogWarning("Failed to navigate to activity slide. Navigation was skipped.");
                    }
                }
                else
                {
                    LogService.LogWarning("Failed to get slideshow view for activity navigation. Skipping navigation.");
                }
            }
        }


        internal void UpdateView()
        {
            // Each step has its own try block, so a failure in one does not stop the others from
            // running.
            LogService.LogDebug("UpdateView");
            try { _slideShowOverlaysService.ShowToolbarAndActivityView(); } catch (Exception ex) { LogService.LogDebug("UpdateView(), _slideShowOverlaysService, " + ex.ToString()); }
            // Slide processing starts only when the audience slide viewer setting is on, and uses
            // the stored show window.
            try { if (_configService.GetConfig().UserInfo.WebviewSettings.IsShowAudienceSlideViewer) _slideProcessingService.StartProcessing(SlideShowWindow); } catch (Exception ex) { LogService.LogDebug(ex.ToString()); }
            try { SendQuizSummaryProps(); } catch (Exception ex) { LogService.LogDebug(ex.ToString()); }
        }

        internal void UpdatePptName(string fullName)
        {
            // Every handler is removed under the old name before _pptName changes. Registrations
            // left under the old token would keep receiving that presentation's messages.
            Messenger.Default.Unregister<ResetActivityMessage>(this, _pptName, OnResetActivityMessageReceived);
            Messenger.Default.Unregister<InsertWhiteboardMessage>(this, _pptName, OnInsertWhiteboardMessageReceived);
            Messenger.Default.Unregister<InsertSlideMessage>(this, _pptName, OnInsertSlideMessageReceived);
            Messenger.Default.Unregister<InsertAiQuizSlideMessage>(this, _pptName, OnInsertAiQuizSlideMessageReceived);
            Messenger.Default.Unregister<InsertBrowserPageAsSlideMessage>(this, _pptName, OnInsertBrowserPageAsSlideMessageReceived);
            Messenger.Default.Unregister<StartSlideshowAgainMessage>(this, _pptName, OnStartSlideshowAgainMessageReceived);
            Messenger.Default.Unregister<ReconnectPresenterMessage>(this, _pptName, OnReconnectPresenterMessageReceived);
            Messenger.Default.Unregister<BackToActivityMessage>(this, _pptName, OnBackToActivityMessageReceived);
            Messenger.Default.Unregister<NavigateToActivitySlideMessage>(this, _pptName, OnNavigateToActivitySlideMessageReceived);
            Messenger.Default.Unregister<UploadedSlideInfoMessage>(this, _pptName, OnUploadedSlideInfoMessageReceived);
            _pptName = fullName;
            Messenger.Default.Register<ResetActivityMessage>(this, _pptName, OnResetActivityMessageReceived);
            Messenger.Default.Register<InsertWhiteboardMessage>(this, _pptName, OnInsertWhiteboardMessageReceived);
            Messenger.Default.Register<InsertSlideMessage>(this, _pptName, OnInsertSlideMessageReceived);
            Messenger.Default.Register<InsertAiQuizSlideMessage>(this, _pptName, OnInsertAiQuizSlideMessageReceived);
            Messenger.Default.Register<InsertBrowserPageAsSlideMessage>(this, _pptName, OnInsertBrowserPageAsSlideMessageReceived);
            Messenger.Default.Register<StartSlideshowAgainMessage>(this, _pptName, OnStartSlideshowAgainMessageReceived);
            Messenger.Default.Register<ReconnectPresenterMessage>(this, _pptName, OnReconnectPresenterMessageReceived);
            Messenger.Default.Register<BackToActivityMessage>(this, _pptName, OnBackToActivityMessageReceived);
            Messenger.Default.Register<NavigateToActivitySlideMessage>(this, _pptName, OnNavigateToActivitySlideMessageReceived);
            // The slide-info handler is registered only during a show, once slide processing exists.
            if (SlideShowWindow != null && _slideProcessingService != null)
            {
                Messenger.Default.Register<UploadedSlideInfoMessage>(this, _pptName, OnUploadedSlideInfoMessageReceived);
            }
        }

        #endregion Private methods
    }
}
