/*
 * Hosts the add-in in PowerPoint and keeps one PresentationParts entry per open presentation.
 * Startup brings up logging, the dispatcher, view models, services and the UI language, and only
 * then hooks PowerPoint's events. Window activation, selection change and slide-show begin create
 * an entry on first sight through GetOrAddPresentation. Save and activation carry a rename over to
 * the parts, and close and shutdown tear the entry down. An entry's slide-show web view starts
 * only after its edit-mode web view reports online.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.BL;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services;
using Calvodor2.PowerPoint.Services.Interfaces;
using Calvodor2.PowerPoint.ViewModel;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Updater;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;

namespace Calvodor2.PowerPoint
{
    /// <summary>
    /// The add-in as the VSTO runtime loads it into PowerPoint. Start-up registers the services,
    /// forwards PowerPoint's application events to PptEventsWrapper and gives every presentation
    /// with a window its PowerPointMain, SlideManagerService and web views; a slide show gets a
    /// SlideShowInstance from its begin to its end.
    /// </summary>
    public partial class ThisAddIn : AddInBase
    {
        /// <summary>
        /// Keyed by the Presentation object rather than its name, so a rename does not lose the
        /// entry; the current name lives in PptName.
        /// </summary>
        private readonly Dictionary<Presentation, PresentationParts> _presentations = new Dictionary<Presentation, PresentationParts>();
        private PptEventsWrapper _pptEventsWrapper;
        /// <summary>
        /// Set during startup before any presentation's parts are built, because those parts and
        /// SetLanguage read it.
        /// </summary>
        private IConfigService _configService;

        /// <summary>
        /// What the add-in holds for one presentation, under the presentation's full name.
        /// </summary>
        private class PresentationParts
        {
            /// <summary>
            /// The full name, used as messenger token and as the key for the task pane and web view
            /// clean-up; it changes when a save or activation finds a new name.
            /// </summary>
            public string PptName;
            public PowerPointMain PowerPointMain;
            public SlideManagerService SlideManagerService;
            /// <summary>
            /// Each of the three services comes from GetInstanceWithoutCaching, so every
            /// presentation gets its own edit, tutorial and slide-show web views.
            /// </summary>
            public IShowWebViewService WebViewService;
            public IShowWebViewService TutorialWebviewService;
            public IShowWebViewService SlideShowWebviewService;
            /// <summary>
            /// Null except during a slide show of this presentation; while set, a further
            /// SlideShowBegin for it is ignored.
            /// </summary>
            public SlideShowInstance SlideShowInstance;
        }

        /// <summary>
        /// Globals.ThisAddIn is set before InternalStartup so that code reached from the startup
        /// handlers can find the add-in; InternalStartup only attaches handlers, and the real
        /// start-up runs when Startup is raised.
        /// </summary>
        public ThisAddIn(Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
            InternalStartup();
        }

        public Application Application { get; }

        public PptEventsWrapper PptEventsWrapper => _pptEventsWrapper;

        public CalvoDorRibbon Ribbon { get; private set; }

        /// <summary>
        /// Only looks up; unlike GetOrAddPresentation it never creates parts and returns null for a
        /// null or untracked presentation.
        /// </summary>
        public PowerPointMain GetPowerPointMain(Presentation presentation)
        {
            return presentation != null && _presentations.TryGetValue(presentation, out var parts) ? parts.PowerPointMain : null;
        }

        public SlideManagerService GetSlideManagerService(Presentation presentation)
        {
            return presentation != null && _presentations.TryGetValue(presentation, out var parts) ? parts.SlideManagerService : null;
        }

        public SlideShowInstance GetSlideShowInstance(Presentation presentation)
        {
            return presentation != null && _presentations.TryGetValue(presentation, out var parts) ? parts.SlideShowInstance : null;
        }

        /// <summary>
        /// The PowerPointMain of the active window's presentation; the ribbon's commands go to it.
        /// </summary>
        public PowerPointMain ActivePowerPointMain => GetPowerPointMain(PptComSafe.GetActivePresentationSafe());

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Logging starts first so that every later failure in start-up can be logged.
            LogService.Init();
            LogService.LogDebug("ThisAddIn_Startup");

            DispatcherHelper.Initialize();
            try
            {
                ViewModelLocator.Init();
            }
            catch (TypeInitializationException ex)
            {
                // Where WPF can't be loaded, the view models that start at once fail; the services
                // registered before them stay.
                LogService.LogError("Failed to register the view models", ex, nameof(ThisAddIn_Startup), PptMode.Edit, CpModule.UI);
            }
            // Runs after ViewModelLocator.Init, and Register skips interfaces already registered,
            // so any registration made there takes precedence over these.
            RegisterServices();

            _configService = SimpleIoc.Default.GetInstance<IConfigService>();
            SetLanguage(_configService.GetConfig().Language);

            // The ribbon subscribes to its messages in its constructor, so it must exist before
            // presentations are added and start sending them.
            Ribbon = new CalvoDorRibbon();
            RegisterMessages();

            // PowerPoint's events are routed through one wrapper, so PowerPointMain and
            // SlideShowInstance, which are handed the same wrapper, see the same stream as the
            // handlers below.
            _pptEventsWrapper = new PptEventsWrapper();
            Application.SlideShowBegin += _pptEventsWrapper.RaiseSlideShowBegin;
            Application.SlideShowNextSlide += _pptEventsWrapper.RaiseSlideShowNextSlide;
            Application.SlideShowOnNext += _pptEventsWrapper.RaiseSlideShowOnNext;
            Application.SlideShowOnPrevious += _pptEventsWrapper.RaiseSlideShowOnPrevious;
            Application.SlideShowNextClick += _pptEventsWrapper.RaiseSlideShowNextClick;
            Application.SlideShowEnd += _pptEventsWrapper.RaiseSlideShowEnd;
            Application.WindowSelectionChange += _pptEventsWrapper.RaiseWindowSelectionChange;
            Application.WindowActivate += _pptEventsWrapper.RaiseWindowActivate;
            Application.SlideSelectionChanged += _pptEventsWrapper.RaiseSlideSelectionChanged;

            _pptEventsWrapper.WindowActivate += PptEventsWrapper_WindowActivate;
            _pptEventsWrapper.WindowSelectionChange += PptEventsWrapper_WindowSelectionChange;
            _pptEventsWrapper.SlideShowBegin += PptEventsWrapper_SlideShowBegin;
            _pptEventsWrapper.SlideShowEnd += PptEventsWrapper_SlideShowEnd;
            // Save and close go straight to the Application, not through the wrapper.
            Application.PresentationSave += Application_PresentationSave;
            Application.PresentationClose += Application_PresentationClose;

            // Presentations opened before the add-in was loaded get their parts now.
            foreach (DocumentWindow window in Application.Windows)
            {
                // A presentation with several windows is met once per window, but
                // GetOrAddPresentation returns the existing entry after the first, so it gets one
                // set of parts.
                GetOrAddPresentation(window.Presentation);
            }

            // Not awaited; CheckForUpdate logs its own failures, so start-up does not wait on the
            // network.
            _ = UpdateManager.CheckForUpdate();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            LogService.LogDebug("ThisAddIn_Shutdown");

            // The keys are copied first because RemovePresentation removes from the dictionary,
            // and changing it while enumerating Keys would throw.
            foreach (var presentation in _presentations.Keys.ToList())
            {
                RemovePresentation(presentation);
            }

            try
            {
                // Runs after the per-presentation clean-ups were started; a failure is only logged
                // so that shutdown still unregisters messages.
                WebViewManager.Instance.WebviewCleanForAll();
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }

            // Drops the three registrations made in RegisterMessages.
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// The add-in's services that are asked for through SimpleIoc, beside those
        /// ViewModelLocator registers.
        /// </summary>
        private static void RegisterServices()
        {
            Register<IActivityService, ActivityService>();
            Register<ITaskpaneService, TaskpaneService>();
            Register<IInsertSlideService, InsertSlideService>();
            Register<IOpenSaveFileDialogService, OpenSaveFileDialogService>();
            Register<IGenerateCsvService, GenerateCsvService>();
            Register<IExportPdfService, ExportPdfService>();
            Register<ILibraryTemplateService, LibraryTemplateService>();
            Register<ISlideShowBackendService, SlideShowBackendService>();
            Register<ILocalizationService, LocalizationService>();
        }

        /// <summary>
        /// The constraint makes sure TClass implements TInterface, and the IsRegistered check makes
        /// the first registration of an interface stick.
        /// </summary>
        private static void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface
        {
            if (!SimpleIoc.Default.IsRegistered<TInterface>())
            {
                SimpleIoc.Default.Register<TInterface, TClass>();
            }
        }

        private void RegisterMessages()
        {
            Messenger.Default.Register<CloseSlideShowViewMessage>(this, OnCloseSlideShowViewMessageReceived);
            // Each message starts a new, unawaited update check.
            Messenger.Default.Register<CheckForUpdateMessage>(this, obj => _ = UpdateManager.CheckForUpdate());
            // The language is read from the config again, so a changed setting takes effect
            // without restarting.
            Messenger.Default.Register<UpdateLocalizationMessage>(this, obj => SetLanguage(_configService.GetConfig().Language));
        }

        /// <summary>
        /// Shows the texts in the user's language and fetches that language's file from the
        /// server; the English file stands in until it is there.
        /// </summary>
        private void SetLanguage(string language)
        {
            try
            {
                // A null or empty language leaves the current UI culture as it is; an unknown name
                // makes CultureInfo throw, which is caught and logged below. Only the current
                // thread's culture changes.
                if (!string.IsNullOrEmpty(language))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
                }

                // Only the two-letter code is passed on; for example a language of "de-DE" yields
                // "de".
                var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // The result is discarded, so the fetch is not awaited here.
                _ = SimpleIoc.Default.GetInstance<ILocalizationService>().GetLocalizationBasePath(culture);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to set the language", ex, nameof(SetLanguage), PptMode.Edit, CpModule.Localization);
            }
        }

        /// <summary>
        /// The server ended the session or signed the user out: the running slide show ends.
        /// </summary>
        private void OnCloseSlideShowViewMessageReceived(CloseSlideShowViewMessage obj)
        {
            LogService.LogDebug($"{nameof(OnCloseSlideShowViewMessageReceived)}: IsKickedOut={obj.IsKickedOut}, IsSignalRNotConnected={obj.IsSignalRNotConnected}");
            // When no slide show window is active, the message does nothing.
            var window = PowerpointUtility.GetActiveSlideShowWindow();
            if (window != null)
            {
                // Exit is called through ComSafeExecutor, guarded by a check that the window still
                // has a View.
                ComSafeExecutor.Execute(
                    () => window.View.Exit(),
                    () => { },
                    "SlideShowWindow.View.Exit (CloseSlideShowViewMessage)",
                    condition: () => window?.View != null);
            }
        }

        /// <summary>
        /// One PowerPointMain, SlideManagerService and set of web views per presentation,
        /// created the first time one of its windows is seen.
        /// </summary>
        private PresentationParts GetOrAddPresentation(Presentation presentation)
        {
            // Callers treat a null result as "nothing to do" and return.
            if (presentation == null)
            {
                return null;
            }

            if (_presentations.TryGetValue(presentation, out var parts))
            {
                return parts;
            }

            var pptName = PptComSafe.GetPresentationFullNameSafe(presentation, nameof(GetOrAddPresentation));
            LogService.LogDebug($"Add-in parts for {pptName}");
            // The global name is set to each presentation as its parts are created, so during the
            // start-up loop the last one added holds it until a window activation sets it again.
            PresentationStatus.PresentationName = pptName;

            parts = new PresentationParts
            {
                PptName = pptName,
                WebViewService = SimpleIoc.Default.GetInstanceWithoutCaching<IShowWebViewService>(),
                TutorialWebviewService = SimpleIoc.Default.GetInstanceWithoutCaching<IShowWebViewService>(),
                SlideShowWebviewService = SimpleIoc.Default.GetInstanceWithoutCaching<IShowWebViewService>()
            };
            // Later calls for the same presentation return this entry instead of building a second
            // set.
            _presentations[presentation] = parts;

            parts.PowerPointMain = new PowerPointMain(pptName, _pptEventsWrapper, parts.WebViewService, parts.TutorialWebviewService, parts.SlideShowWebviewService);
            // The handler captures the parts object, not the name, so it uses the current PptName
            // even after a rename.
            parts.PowerPointMain.EditModeWebViewOnlineMessageReceivedEvent += (s, e) => InitializeSlideShowWebView(parts);
            // The SlideManagerService shares the edit-mode web view service with PowerPointMain.
            parts.SlideManagerService = new SlideManagerService(
                SimpleIoc.Default.GetInstance<IActivityService>(),
                _configService,
                SimpleIoc.Default.GetInstance<ICalvoDorService>(),
                SimpleIoc.Default.GetInstance<IInsertSlideService>(),
                SimpleIoc.Default.GetInstance<IMessageBoxService>(),
                parts.WebViewService,
                pptName);

            SimpleIoc.Default.GetInstance<IActivityService>().PopulateSlidesList(pptName, presentation);

            try
            {
                // A failed task pane is logged and the parts are still returned, so the
                // presentation is still tracked without its pane.
                parts.PowerPointMain.AddPanelIfNeeded(PresentationStatus.IsSignedIn, pptName);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to add the task pane", ex, nameof(GetOrAddPresentation), PptMode.Edit, CpModule.UI);
            }

            return parts;
        }

        /// <summary>
        /// The slide-show web view starts once the edit-mode page is online.
        /// </summary>
        private void InitializeSlideShowWebView(PresentationParts parts)
        {
            try
            {
                // Marks the other web view instances as started before the slide-show web view is
                // initialised against the document window.
                parts.PowerPointMain.IsOtherInstancesInitialized = true;
                _ = parts.SlideShowWebviewService.Initialize(
                    PowerpointUtility.GetDocumentWindowHandler(),
                    PowerpointUtility.GetDocumentWindowSize(),
                    PptMode.SlideShow,
                    parts.PptName,
                    "SlideShowWebviewInstance");
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to initialize the slide show web view", ex, nameof(InitializeSlideShowWebView), PptMode.SlideShow, CpModule.CpWebviewControl);
            }
        }

        private void RemovePresentation(Presentation presentation)
        {
            // An untracked presentation, such as one already removed by a close before shutdown,
            // is skipped.
            if (!_presentations.TryGetValue(presentation, out var parts))
            {
                return;
            }

            LogService.LogDebug($"Remove add-in parts for {parts.PptName}");
            // Removed before clean-up, so lookups made during clean-up no longer find these parts.
            _presentations.Remove(presentation);
            // UpdateManager's event is static and would otherwise keep this PowerPointMain alive
            // and keep notifying it after the presentation closed.
            UpdateManager.OnDownloadCompleted -= parts.PowerPointMain.UpdateManager_OnDownloadCompleted;
            // A presentation opened again under the same name must not find these still listening
            // on its token.
            Messenger.Default.Unregister(parts.PowerPointMain);
            Messenger.Default.Unregister(parts.SlideManagerService);

            try
            {
                // The task pane and web views are released by name; the web view clean-up is
                // started but not awaited.
                SimpleIoc.Default.GetInstance<ITaskpaneService>().Dispose(parts.PptName);
                _ = WebViewManager.Instance.WebviewCleanUpPerPresentationAsync(parts.PptName);
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
        }

        private void PptEventsWrapper_WindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            var parts = GetOrAddPresentation(Pres);
            if (parts == null)
            {
                return;
            }

            // The rename check runs first so that the global name and the pane use the current
            // name.
            UpdatePptNameIfRenamed(Pres, parts);
            PresentationStatus.PresentationName = parts.PptName;
            parts.PowerPointMain.ShowTaskPaneInIndexMode(PresentationStatus.IsSignedIn);
        }

        private void PptEventsWrapper_WindowSelectionChange(Selection Sel)
        {
            var presentation = PptComSafe.GetActivePresentationSafe();
            var parts = GetOrAddPresentation(presentation);
            // GetOrAddPresentation runs before the slide-show check, so parts may be created even
            // though selection changes during a show are otherwise ignored.
            if (parts == null || PresentationStatus.IsInSlideShow)
            {
                return;
            }

            try
            {
                parts.PowerPointMain.SendSelectedSlidesCount();

                var slide = PowerpointUtility.GetCurrentSlide();
                var activity = slide != null ? parts.SlideManagerService.GetTaskpaneActivity(slide) : null;
                var activityButton = slide?.GetActivityButton();
                // The button counts as selected only when the selection is of shapes and one
                // selected shape has the button's Id; because && stops early, ShapeRange is read
                // only for shape selections, so a text or slide selection gives false.
                var isActivityButtonSelected = activityButton != null
                    && Sel.Type == PpSelectionType.ppSelectionShapes
                    && Sel.ShapeRange.Cast<Shape>().Any(t => t.Id == activityButton.Id);

                parts.PowerPointMain.BroadcastActivityToTaskpane(activity, isActivityButtonSelected);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to update the task pane for the selection", ex, nameof(PptEventsWrapper_WindowSelectionChange), PptMode.Edit, CpModule.UI);
            }
        }

        private void Application_PresentationSave(Presentation Pres)
        {
            // Save only updates presentations already tracked; it never creates parts.
            if (_presentations.TryGetValue(Pres, out var parts))
            {
                UpdatePptNameIfRenamed(Pres, parts);
            }
        }

        private void Application_PresentationClose(Presentation Pres)
        {
            RemovePresentation(Pres);
        }

        /// <summary>
        /// A presentation saved under a new name keeps its parts; their message tokens, task pane
        /// and web views move to the new name.
        /// </summary>
        private void UpdatePptNameIfRenamed(Presentation presentation, PresentationParts parts)
        {
            var fullName = PptComSafe.GetPresentationFullNameSafe(presentation, nameof(UpdatePptNameIfRenamed));
            // An empty name, which is what a failed read gives, or an unchanged one leaves
            // everything as it is; saving Presentation1 as Lesson.pptx passes on the new full
            // name.
            if (string.IsNullOrEmpty(fullName) || fullName == parts.PptName)
            {
                return;
            }

            LogService.LogDebug($"Presentation renamed: {parts.PptName} -> {fullName}");
            parts.PptName = fullName;
            parts.PowerPointMain.UpdatePptName(fullName);
            parts.SlideManagerService.UpdatePptName(fullName);
            // Each web view is renamed on its own, so one failing is logged and the others are
            // still updated.
            foreach (var webViewService in new[] { parts.WebViewService, parts.TutorialWebviewService, parts.SlideShowWebviewService })
            {
                try
                {
                    webViewService.UpdatePptName(fullName);
                }
                catch (Exception ex)
                {
                    LogService.LogDebug(ex.ToString());
                }
            }
        }

        private async void PptEventsWrapper_SlideShowBegin(SlideShowWindow Wn)
        {
            var parts = GetOrAddPresentation(Wn.Presentation);
            // A second begin while an instance exists is ignored, so only one set of overlays runs
            // per presentation.
            if (parts == null || parts.SlideShowInstance != null)
            {
                return;
            }

            LogService.LogDebug($"Slide show begins: {parts.PptName}");
            // The status flags are set before the try, so they stay set even when the overlay
            // set-up below fails.
            PresentationStatus.IsInSlideShow = true;
            PresentationStatus.SlideShowWindow = Wn;

            try
            {
                // With no user settings, the class code label and toolbar are shown, ink overlay
                // stays enabled and the audience slide viewer is off.
                var settings = _configService.GetConfig().UserInfo?.WebviewSettings;
                parts.SlideManagerService.SlideShowBegin();
                parts.SlideManagerService.RegisterWebViewService(parts.SlideShowWebviewService, _pptEventsWrapper, Wn);

                // The timer gets its own uncached web view service, which lives only in the
                // SlideShowInstance, not in the parts.
                var timerWebViewService = SimpleIoc.Default.GetInstanceWithoutCaching<IShowWebViewService>();
                var slideShowInstance = new SlideShowInstance(
                    Wn,
                    _pptEventsWrapper,
                    parts.SlideShowWebviewService,
                    timerWebViewService,
                    parts.PptName,
                    settings?.IsShowClassCodeLabelInSlideshow ?? true,
                    settings?.IsShowToolbarInSlideshow ?? true,
                    settings?.DisableInkOverlay ?? false,
                    Guid.NewGuid().ToString());
                // Stored before the awaited set-up, so a SlideShowEnd arriving during Initialize
                // finds the instance and disposes it.
                parts.SlideShowInstance = slideShowInstance;
                // The PptName token means only sync messages sent for this presentation's name
                // reach this instance; SlideShowEnd removes the registration.
                Messenger.Default.Register<SyncWebviewInstanceMessage>(slideShowInstance, parts.PptName, slideShowInstance.SyncWebviewState);

                slideShowInstance.Init(parts.SlideManagerService, settings?.IsShowAudienceSlideViewer ?? false);

                _ = timerWebViewService.Initialize(
                    PptComSafe.GetSlideShowWindowHandleSafe(Wn, nameof(PptEventsWrapper_SlideShowBegin)),
                    PowerpointUtility.GetDocumentWindowSize(),
                    PptMode.SlideShow,
                    parts.PptName,
                    "timer");
                await slideShowInstance.Initialize();
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to start the slide show overlays", ex, nameof(PptEventsWrapper_SlideShowBegin), PptMode.SlideShow, CpModule.PptOverlays);
            }
        }

        private async void PptEventsWrapper_SlideShowEnd(Presentation Pres)
        {
            // An untracked presentation has no show state to tear down.
            if (!_presentations.TryGetValue(Pres, out var parts))
            {
                return;
            }

            LogService.LogDebug($"Slide show ends: {parts.PptName}");
            var slideShowInstance = parts.SlideShowInstance;
            // Cleared before any await, so a new slide show begun during clean-up can create a
            // fresh instance.
            parts.SlideShowInstance = null;
            PresentationStatus.SlideShowWindow = null;

            try
            {
                if (slideShowInstance != null)
                {
                    // Unregistered first so no sync message reaches the instance while it is being
                    // disposed.
                    Messenger.Default.Unregister<SyncWebviewInstanceMessage>(slideShowInstance);
                    await slideShowInstance.DisposeAll(Pres);
                }

                // The backend and the slide manager end their show after the overlays are
                // disposed, and the instance's web view is disposed last.
                SimpleIoc.Default.GetInstance<ISlideShowBackendService>().EndSlideShow();
                await parts.SlideManagerService.EndSlideShow(Pres);
                slideShowInstance?.DisposeWebview();
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to end the slide show", ex, nameof(PptEventsWrapper_SlideShowEnd), PptMode.SlideShow, CpModule.SlideShow);
            }
        }

        private void InternalStartup()
        {
            // Start-up and shutdown work runs only when these events are raised, not in the
            // constructor.
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }
    }
}
