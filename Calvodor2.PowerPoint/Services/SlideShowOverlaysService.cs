using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.BL;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Activities;
using Calvodor2.PowerPoint.ViewModel;
using Calvodor2.PowerPoint.Views;
using CalvoDor2.Controls.Events;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using NextOverlays.Location.Trackers;
using NextOverlays.Models;
using NextOverlays.Services;
using NextOverlays.Trackers.SlideShow;
using NextOverlays.Views;
using Overlays.Annotations.Elements.Models;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Clsmgr = CalvoDor2.Controls.Helpers;

namespace Calvodor2.PowerPoint.Services
{   
    /// <summary>
    /// In the Play mode, manages all overlays such as ToolbarView, ActivityView etc.
    /// </summary>
    public partial class SlideShowOverlaysService
    {
        private STAHelper _staHelper;
        private PptStateService _pptStateService;
        private ActivityView _activityView;
        private ClassCodeView _classCodeView;
        private ToolbarView _toolbarView;
        private InkOverlayStateService _inkOverlayStateService;
        private InkingOverlayWindow _inkingOverlayWindow;

        // Web View Services
        private readonly IShowWebViewService _showWebViewService;
        private readonly IShowWebViewService _iTimerWebViewService;
        private readonly IConfigService _configService;
        private readonly string _pptName;
        private bool _showClassCode;
        private bool _showToolBar;
        private bool _disableInkOverlay;
        private SlideShowWindow _slideShowWindow;
        private readonly IntPtr _slideShowWindowHwnd;
        private readonly PptEventsWrapper _pptEventsWrapper;
        private readonly ActivitiesWebViewService _activitiesWebViewService;
        private readonly TimerWebViewService _timerWebViewService;
        private readonly SlideManagerService _slideManagerService;
        private BoundingBoxHandleProperties _boundingBoxHandleProperties;
        private bool _overlaysInitialized;
        private bool _isDisposed; // <-- prevent double dispose

        // Simple flag to prevent shutdown reentry and race conditions
        private bool _isShuttingDown;

        // Internal session identifier (not exposed to UI or logs)
        private readonly string _sessionId;

        // Limit recovery attempts to prevent endless loops
        private int _recoveryAttempts = 0;
        private const int MaxRecoveryAttempts = 3;
        private const int RecoveryDelayMs = 200;
        private bool _isParentSet; // <-- prevent repeated owner assignment
 
        private IntPtr _inkingOverlayWindowHandle = IntPtr.Zero; // Cached handle for cleanup

        // SLIDE ID TRACKING to prevent race conditions
        private object _slideIdLock = new object();
        private int _currentSlideId = -1;
        private int _loadedSlideId = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SlideShowOverlaysService"/> class.
        /// Sets up the overlays and registers event handlers.
        /// </summary>
        /// <param name="slideShowWindow">Powerpoint instance used as the main context.</param>
        /// <param name="showWebViewService"></param>
        /// <param name="iTimerWebViewService"></param>
        ///  <param name="showClassCode"></param>
        ///  <param name="showToolBar"></param>
        ///  <param name="disableInkOverlay"></param>
        public SlideShowOverlaysService(SlideShowWindow slideShowWindow, IShowWebViewService showWebViewService,
            IShowWebViewService iTimerWebViewService, IConfigService configService, PptEventsWrapper pptEventsWrapper,
            ActivitiesWebViewService activitiesWebViewService, TimerWebViewService timerWebViewService,
            bool showClassCode, bool showToolBar, bool disableInkOverlay, string pptName,
            SlideManagerService slideManagerService, string sessionId)
        {
            LogService.LogDebug("Ctor: " + nameof(SlideShowOverlaysService) + "()");

            this._slideShowWindow = slideShowWindow;
            // Guard HWND access in case window is transient
            this._slideShowWindowHwnd = ComSafeExecutor.Execute(() => (IntPtr)_slideShowWindow.HWND,
                () => IntPtr.Zero, "Get SlideShowWindow.HWND (ctor)", PptMode.SlideShow, CpModule.PptOverlays,
                RecoveryAttempts: 1, RecoveryDelayMs: 200, ValidateBeforeCall: () => _slideShowWindow != null);
            this._showWebViewService = showWebViewService;
            this._iTimerWebViewService = (IShowWebViewService)iTimerWebViewService;

            _activitiesWebViewService = activitiesWebViewService;
            _timerWebViewService = timerWebViewService;
            _pptEventsWrapper = pptEventsWrapper;
            
            _showClassCode = showClassCode;
            _showToolBar = showToolBar;
            _disableInkOverlay = disableInkOverlay;
            _configService = configService;
            _pptName = pptName;
            _slideManagerService = slideManagerService;
            _sessionId = sessionId;
        }

        /// <summary>
        /// The STA thread that manages all the overlay UIs provided by the CalvoDor.
        /// </summary>
        public STAHelper STAHelper => _staHelper;
        
        public ActivityView ActivityView => _activityView;

        /// <summary>
        /// Creates the overlay windows on the given STA thread and shows them for the current slide.
        /// </summary>
        /// <param name="staHelper">The STA thread that owns the overlay windows.</param>
        public async Task Initialize(STAHelper staHelper)
        {
            LogService.LogDebug(nameof(SlideShowOverlaysService) + ": Initialize");

            try {
                // Memory diagnostic at slideshow start
                try
                {
                    // 1048576 is 1024 x 1024, so this is whole megabytes, rounded down.
                    long memMB = GC.GetTotalMemory(false) / 1048576;
                    LogService.LogInfo($"[MEMORY] Slideshow start: {memMB} MB", logInteraction: false);
                }
                catch (Exception ex)
                {
                    LogService.LogError("[MEMORY] Failed to get memory usage at start", ex, "Initialize.MemoryStart", PptMode.SlideShow, CpModule.PptOverlays);
                }
                
                this._staHelper = staHelper;

                var app = Globals.ThisAddIn.Application;
                var hWnd = ComSafeExecutor.Execute(() => (IntPtr)_slideShowWindow.HWND,
                    () => IntPtr.Zero, "Get SlideShowWindow.HWND (Initialize)", PptMode.SlideShow, CpModule.PptOverlays,
                    RecoveryAttempts: 1, RecoveryDelayMs: 200, ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));
                // The overlays are owned by the real parent of the slideshow HWND, not by the HWND
                // PowerPoint reports.
                IntPtr slideShowWindowHandle = NextOverlays.Utilities.User32.GetRealParent(hWnd);
                var slideShowSize = ComSafeExecutor.Execute(() =>
                {
                    float slideWidth = _slideShowWindow.View.Slide.Application.ActivePresentation.PageSetup.SlideWidth;
                    float slideHeight = _slideShowWindow.View.Slide.Application.ActivePresentation.PageSetup.SlideHeight;
                    return new SizeF(slideWidth, slideHeight);
                }, () => SizeF.Empty, "Get slide size (Initialize)", PptMode.SlideShow, CpModule.PptOverlays,
                    RecoveryAttempts: 1, RecoveryDelayMs: 200, ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));

                // Any zero handle or empty slide size ends setup with a warning and no overlay
                // windows; later calls guarded by _overlaysInitialized then do nothing.
                if (hWnd == System.IntPtr.Zero || slideShowWindowHandle == System.IntPtr.Zero || slideShowSize == System.Drawing.SizeF.Empty)
                {
                    LogService.LogWarning(nameof(SlideShowOverlaysService) + ": Unable to obtain slideshow size/handle. Skipping overlay UI initialization.");
                    return; // avoid crash in environments where we cannot get status bar/slide size
                }

                // This is the dispatcher of the calling thread, not the overlay STA; the trackers
                // and views get it to marshal back to that thread.
                System.Windows.Threading.Dispatcher currentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                
                var officeVersion = Utility.GetOfficeVersion();
                
                // Defensive check: Only create PptWindowTracker if SlideShowWindow is valid
                if (!PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow))
                {
                    LogService.LogWarning("SlideShowOverlaysService: SlideShowWindow is not valid. Skipping PptWindowTracker creation.");
                    _pptWindowTracker = null;
                }
                else
                {
                    _pptWindowTracker = new PptWindowTracker(_slideShowWindow, currentDispatcher);
                }
                
                _slideShowTracker = new SlideShowTracker(_pptEventsWrapper, _slideShowWindow, officeVersion);
                _slideManagerService.SlideProcessingService.RegisterTracker(_slideShowTracker);
                // Activity buttons on slides are hidden because the activity view draws its own
                // over them during the show.
                _slideManagerService.HideActivityButtons(); // hide existed activity button

                // Initialize UI components on the STA thread
                await _staHelper.Dispatcher.InvokeAsync(new Func<Task>(async () =>
                {
                    try
                    {
                        LogService.LogDebug($"{nameof(SlideShowOverlaysService)}: Initializing class code view, Inking window view, toolbar view and activity view");

                        Clsmgr.ActivityManager.Instance.PptFileHavingCpRunning = _pptName;

                        // Create view models
                        ClassCodeVeiwModel classCodeVeiwModel = new ClassCodeVeiwModel(_showWebViewService, _iTimerWebViewService, currentDispatcher, _showClassCode);
                        classCodeVeiwModel.SetChildViewModel(SimpleIoc.Default.GetInstance<CalvoDor2.Controls.ViewModel.TimerControlViewModel>());

                        // Create services
                        this._pptStateService = new PptStateService(currentDispatcher, _slideShowWindow, slideShowWindowHandle);
                        _showWebViewService.WebViewVisibilityChanged += WebView_WebViewVisibilityChanged;

                        // Create activity view
                        _activityView = new ActivityView(slideShowSize, _pptWindowTracker, this._showWebViewService, _pptName, _slideManagerService.SlideProcessingService);

                        // Defaults to the free version when the config or user info is missing.
                        bool isFreeVersion = !_configService.GetConfig()?.UserInfo?.User?.IsOnPro ?? true;

                        // Create stroke overlay view with full shape editing capabilities
                        _boundingBoxHandleProperties = new BoundingBoxHandleProperties();
                        
                        // Apply font size from config
                        if (_configService.GetConfig().ToolbarState.FontSize >= 8)
                        {
                            _boundingBoxHandleProperties.TextFontSize = _configService.GetConfig().ToolbarState.FontSize;
                        }
                        
                        // Use the slideshow window handle directly (parent HWND fetched above)
                        this._inkingOverlayWindow = new InkingOverlayWindow(
                            slideShowWindowHandle, // Use direct parent handle
                            _pptWindowTracker,
                            _slideShowTracker,
                            _boundingBoxHandleProperties,
                            currentDispatcher,
                            isFreeVersion,
                            slideShowSize.Width,  // Use slide dimensions (720x540 typical) instead of screen resolution
                            slideShowSize.Height);
                        // Show overlay only when drawing UI is enabled
                        if (_showToolBar && !_disableInkOverlay)
                        {
                            _inkingOverlayWindow.Show();
                        }
                            
                        // CRITICAL: Cache window handle for cleanup - must be done IMMEDIATELY
                        // Handle may become unavailable after window hide, causing cleanup failures
                        try
                        {
                            // Creating the helper on a window that was never shown may give a zero
                            // handle, which is then cached as-is.
                            var windowHelper = new WindowInteropHelper(_inkingOverlayWindow);
                            _inkingOverlayWindowHandle = windowHelper.Handle;
                            
                            try
                            {
                                LogService.LogDebug($"[HANDLE_CACHE] Successfully cached InkingOverlayWindow handle: {_inkingOverlayWindowHandle} (0x{_inkingOverlayWindowHandle.ToInt64():X}) on thread {System.Threading.Thread.CurrentThread.ManagedThreadId}");
                            }
                            catch 
                            { 
                                LogService.LogDebug("[HANDLE_CACHE] Handle cached but logging failed");
                            }
                        }
                        catch (Exception cacheEx)
                        {
                            _inkingOverlayWindowHandle = IntPtr.Zero; // Reset on failure
                            try
                            {
                                LogService.LogError("[HANDLE_CACHE] Failed to cache window handle - cleanup may fail!", cacheEx, "Initialize.CacheHandle", PptMode.SlideShow, CpModule.PptOverlays);
                            }
                            catch { }
                        }
                            
                        // Subscribe to inking action changes for new overlay
                        _inkingOverlayWindow.InkingActionsChanged += InkingOverlayWindow_InkingActionsChanged;
                        _inkOverlayStateService = new InkOverlayStateService(_inkingOverlayWindow);
                                
                        // Set overlay as owned window - toolbar and class code will be positioned to make this stroke canvas TOPMOST
                        WindowInteropHelper inkingOverlayWindowHelper = new WindowInteropHelper(_inkingOverlayWindow);
                        // The ink window is owned by the PowerPoint window through Win32, so it
                        // stays above the slideshow and minimizes with it.
                        inkingOverlayWindowHelper.Owner = slideShowWindowHandle; // Direct handle to PowerPoint slideshow window

                        // Create toolbar view
                        _toolbarView = new ToolbarView(
                            _pptWindowTracker,
                            _pptStateService,
                            this._inkOverlayStateService,
                            this._showWebViewService,
                            this._activitiesWebViewService,
                            this._timerWebViewService,
                            currentDispatcher);

                        // Set toolbar state
                        _toolbarView.SetToolbarState(_configService.GetConfig().ToolbarState);

                        // Set parent
                        if (_showToolBar)
                        {
                            // SetParent gives the toolbar the ink window as owner when ink is on,
                            // so the toolbar stays above the canvas.
                            SetParent(_toolbarView);
                            _toolbarView.Show();
                            User32.SetForegroundWindow(new WindowInteropHelper(_toolbarView).Handle);
                            LogService.LogInfo("[S] Toolbar appeared");
                        }

                        // Create class code view
                        _classCodeView = new ClassCodeView(
                            slideShowSize,
                            _pptWindowTracker,
                            _showWebViewService,
                            currentDispatcher)
                        {
                            DataContext = classCodeVeiwModel
                        };

                        // Set parent
                        SetParent(_classCodeView);

                        // Show windows
                        _classCodeView.Show();
                        // Each overlay is brought to the front in turn, class code before
                        // activity, so later windows end up on top.
                        User32.SetForegroundWindow(new WindowInteropHelper(_classCodeView).Handle);

                        // Display the user almost complete slide show with OnBoard Slide
                        // if user is a first time comer to the slide show.
                        if (_configService.GetConfig().UserInfo?.User?.BeforeFirstSlideshow == true)
                        {
                            ShowOnBoardingForFirstTimeSlideShow();
                        }

                        // Set parent.
                        SetParent(_activityView);

                        // Show all the flipper views for the first slide.
                        _activityView?.Show();
                        if (_activityView != null)
                        {
                            User32.SetForegroundWindow(new WindowInteropHelper(_activityView).Handle);
                        }

                        // Wire up the OnButtonClickEvent for timer.
                        classCodeVeiwModel.OnButtonClickEvent += TimerViewModel_OnButtonClickEvent;

                        // Register event
                        RegisterEvents();
                        
                        LogService.LogDebug($"{nameof(SlideShowOverlaysService)}: Initialization completed");

                        // Mark as initialized; toolbar, activity view and timer updates wait for this.
                        _overlaysInitialized = true;
                        
                        // Initialize InkOverlayDataService for this slideshow
                        InitializeInkOverlayDataService();

                        // The first slide needs its own drawing, since no slide-change event fires
                        // for it.
                        await ShowNextSlide(_slideShowWindow);
                    }
                    catch (COMException cex)
                    {
                        LogService.LogError($"COM exception during overlay initialization", cex, "InitializeOverlays", PptMode.SlideShow, CpModule.PptOverlays);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError($"Failed to initialize overlays", ex, "InitializeOverlays", PptMode.SlideShow, CpModule.PptOverlays);
                        throw;
                    }
                }), DispatcherPriority.Send).Task.Unwrap();
            }
            catch (COMException cex)
            {
                LogService.LogError($"COM exception in SlideShowOverlaysService.Initialize", cex, nameof(Initialize), PptMode.SlideShow, CpModule.PptOverlays);
                throw;
            }
            catch (Exception ex)
            {
                LogService.LogError($"Failed to initialize SlideShowOverlaysService", ex, nameof(Initialize), PptMode.SlideShow, CpModule.PptOverlays);
                throw;
            }
        }

        private void InitializeInkOverlayDataService()
        {
            // Hash filename and SessionId for safe, unique storage without path length issues
            var rawCombo = _pptName + _sessionId;
            // The name plus session ID is hashed to a fixed-length file name, so long or unusual
            // names cannot break the path and each session gets its own file.
            var hashedFilename = Utility.ComputeSha256Hash(rawCombo);
                    
            // Check if _slideShowTracker is initialized before creating InkOverlayDataService
            if (_slideShowTracker == null)
            {
                LogService.LogError("InitializeInkOverlayDataService: _slideShowTracker is null, cannot initialize InkOverlayDataService", null, "InitializeInkOverlayDataService", PptMode.SlideShow, CpModule.PptOverlays);
                return; // Cannot create InkOverlayDataService without valid SlideShowTracker
            }
            if (_inkingOverlayWindow == null)
            {
                LogService.LogError("InitializeInkOverlayDataService: _inkingOverlayWindow is null, cannot initialize InkOverlayDataService", null, "InitializeInkOverlayDataService", PptMode.SlideShow, CpModule.PptOverlays);
                return; // Cannot create InkOverlayDataService without valid InkingOverlayWindow
            }
            if (_slideShowWindow == null)
            {
                LogService.LogError("InitializeInkOverlayDataService: _slideShowWindow is null, cannot initialize InkOverlayDataService", null, "InitializeInkOverlayDataService", PptMode.SlideShow, CpModule.PptOverlays);
                return; // Cannot create InkOverlayDataService without valid SlideShowWindow
            }
            try
            {
                _inkingOverlayDataService = new InkOverlayDataService(
                    Globals.ThisAddIn.Application,
                    _slideShowWindow,
                    _inkingOverlayWindow,
                    _slideShowTracker,
                    Utility.GetExportAnnotationsDataPath(hashedFilename + ".json"),
                    _sessionId);
            }
            catch (NullReferenceException ex)
            {
                LogService.LogError("InkOverlayDataService initialization error.",
                    ex, $"{nameof(InkOverlayDataService)}()", PptMode.SlideShow, CpModule.PptGeneral,
                    new
                    {
                        _slideShowWindow, _inkingOverlayWindow, _slideShowTracker
                    });
                return;
            }

            // subscribe to slide changes
            if (_slideShowTracker != null)
            {
                try
                {
                    // SlideShowWindowInvalid event may not exist in current NextOverlays.dll version
                    _slideShowTracker.SlideShowWindowInvalid += SlideShowTracker_SlideShowWindowInvalid;
                }
                catch (MissingMethodException mme)
                {
                    LogService.LogWarning($"SlideShowWindowInvalid event not available in current NextOverlays version: {mme.Message}");
                }
                catch (Exception ex)
                {
                    LogService.LogError("Failed to subscribe to SlideShowWindowInvalid event", ex, "InitializeInkOverlayDataService", PptMode.SlideShow, CpModule.PptOverlays);
                }
            }
                    
            // Messages are matched by the presentation name token, so resets for another open
            // presentation are ignored.
            Messenger.Default.Register<ResetToolbarActionsMessage>(this, _pptName, OnResetToolbarActionsMessageReceived);
                    
            _pptWindowTracker?.Start();
            try
            {
                // The trackers start only after the data service and handlers exist, so the first
                // events are not missed.
                _slideShowTracker.Start(initializeWindowStateBeforeStart: true);
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
        }

        private void OnResetToolbarActionsMessageReceived(ResetToolbarActionsMessage obj)
        {
            _inkingOverlayWindow?.ResetInkingActionProps();
        }

        /// <summary>
        /// Handles inking action changes from the new modular overlay system.
        /// Syncs toolbar actions with WebSocket messages.
        /// </summary>
        /// <param name="sender">The sender object (InkingOverlayWindow).</param>
        /// <param name="e">Event arguments containing the updated inking action properties.</param>
        private void InkingOverlayWindow_InkingActionsChanged(object sender, InkingActionsUpdatedEventArgs e)
        {
            PostSyncToolbarActions(e.InkingActionProps);
        }

        private void PostSyncToolbarActions(SyncInkingActionProps syncInkingActionProps, bool isImmediately = false)
        {
            string actions = Clsmgr.ActivityManager.Instance.ToJson(syncInkingActionProps);
            var msg = new RootPayload()
            {
                Type = PayloadStatus.CP_INKING_ACTIONS_CHANGE,
                Data = actions,
            };
            
            // Immediate posting skips whatever queue PostWebMessage uses.
            if (isImmediately) _showWebViewService.PostWebMessageImmediately(msg);
            else _showWebViewService.PostWebMessage(msg);
        }

        private async void slideShowTracker_SlideIdChanged(object sender, int id)
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }

            // Update current slide ID
            _currentSlideId = id;

            // hide activity for new slide
            if (_loadedSlideId != _currentSlideId)
            {
                await _staHelper.Dispatcher.InvokeAsync(() =>
                {
                    var activitySlideShowControlViewModel = SimpleIoc.Default.GetInstance<ActivitySlideShowControlViewModel>();
                    activitySlideShowControlViewModel.ImageOpacity = 0;
                });
            }
        }

        private async void slideShowTracker_SlideShowNextSlide(SlideShowWindow Wn)
        {
            int slideId = -1;
            try
            {
                // Get slide ID with bounded retry to handle transient invalid states
                slideId = ComSafeExecutor.Execute(() => Wn.View.Slide.SlideID,
                    () => _loadedSlideId,
                    "Get SlideID (NextSlide)",
                    PptMode.SlideShow,
                    CpModule.PptGeneral,
                    RecoveryAttempts: 1,
                    RecoveryDelayMs: 200,
                    ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(Wn));

                // Only update if we successfully got a slide ID
                if (slideId >= 0)
                {
                    lock (_slideIdLock)
                    {
                        _loadedSlideId = slideId;
                    }

                    // Verify consistency between loaded and current slide IDs
                    if (_loadedSlideId != _currentSlideId)
                    {
                        // The loaded slide wins, so a late SlideIdChanged value cannot leave the
                        // two IDs disagreeing.
                        _currentSlideId = _loadedSlideId; // Sync to avoid inconsistency
                    }
                }

                // Capture SlideShowWindow in a local variable that won't change during this method
                var localSlideShowWindow = _slideShowWindow;

                try
                {
                    await ShowNextSlide(localSlideShowWindow);
                }
                catch (COMException ex)
                {
                    LogService.LogDebug(ex.ToString());
                    // A COM failure while showing the slide usually means the window went away;
                    // recovery may swap the window or shut everything down.
                    if (CheckAndShutdownIfWindowInvalid()) return;
                }
                catch (Exception ex)
                {
                    LogService.LogError($"Slide show next slide failed.", ex, nameof(slideShowTracker_SlideShowNextSlide), PptMode.SlideShow, CpModule.PptGeneral);
                    // continue despite error
                }
            }
            catch (COMException ex)
            {
                LogService.LogDebug(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Displays the next slide overlay based on the current presentation state.
        /// Processes slides, shows activity views, and manages slide navigation.
        /// Includes timeout protection and cancellation support to prevent UI freezes.
        /// </summary>
        /// <param name="Wn">The SlideShowWindow instance containing presentation state.</param>
        /// <param name="cancellationToken">Cancellation token for timeout protection (default: no cancellation)</param>
        /// <returns>A Task representing the asynchronous operation.</returns>
        public async Task ShowNextSlide(SlideShowWindow Wn, CancellationToken cancellationToken = default)
        {           
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }
            // The async lambda makes InvokeAsync finish at its first await, so callers do not wait
            // for the slide work to complete.
            await _staHelper.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    await ShowNextSlideAsync(Wn, cancellationToken);

                    // The toolbar is focused first and then focus is handed back to the slideshow,
                    // so keyboard navigation keeps working.
                    if (_showToolBar)
                    {
                        _toolbarView?.Focus();
                    }

                    // Return focus to the slideshow window
                    var slideShowHwnd = ComSafeExecutor.Execute(() => (IntPtr)Wn.HWND,
                        () => IntPtr.Zero, "Get SlideShowWindow.HWND (ShowNextSlide)", PptMode.SlideShow, CpModule.PptOverlays,
                        RecoveryAttempts: 1, RecoveryDelayMs: 200,
                        ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(Wn));
                    if (slideShowHwnd != IntPtr.Zero)
                    {
                        User32.SetFocus(slideShowHwnd);
                    }
                }
                catch (COMException ex)
                {
                    LogService.LogDebug(ex.ToString());
                    CheckAndShutdownIfWindowInvalid();
                }
                catch (TaskCanceledException ex)
                {
                    LogService.LogDebug(ex.ToString());
                }
                catch (Exception ex)
                {
                    LogService.LogDebug(ex.ToString());
                }
            });
        }

        private async Task ShowNextSlideAsync(SlideShowWindow Wn, CancellationToken cancellationToken = default)
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }

            // Check if we have a valid window before waiting
            if (CheckAndShutdownIfWindowInvalid())
            {
                return;
            }

            bool isShowAudienceSlideViewer = _configService.GetConfig()?.UserInfo?.WebviewSettings?.IsShowAudienceSlideViewer ?? false;

            // CRITICAL: Wait for _staHelper.Dispatcher to be ready before any COM operations
            // This prevents NullReferenceException when overlay initialization is still pending
            // Total timeout: 50ms x 10 = 500ms - keep this bounded so slides do not hang after returning from External App
            const int maxWaitMs = 500;
            const int checkIntervalMs = 50;
            int elapsedMs = 0;
            
            // Phase 1: Wait for dispatcher (with outer timeout)
            while (elapsedMs < maxWaitMs && _staHelper?.Dispatcher == null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(checkIntervalMs, cancellationToken);
                elapsedMs += checkIntervalMs;
            }
            
            // CRITICAL: If dispatcher still NULL after outer timeout, abort early
            if (_staHelper?.Dispatcher == null)
            {
                LogService.LogError("_staHelper is not initialized properly", null, nameof(ShowNextSlide), PptMode.SlideShow, CpModule.Unknown);
                return;
            }
            
            // CRITICAL: Check if we have a valid window
            if (CheckAndShutdownIfWindowInvalid())
            {
                return;
            }
            
            SizeF slideSize = await ComSafeExecutor.ExecuteAsync(
                () => 
                {
                    return new SizeF(
                        Wn.View.Slide.Application.ActivePresentation.PageSetup.SlideWidth,
                        Wn.View.Slide.Application.ActivePresentation.PageSetup.SlideHeight
                    );
                },
                () => SizeF.Empty, //Return empty if the com object is null so it can for loop in next attempt
                "Get slide size (ShowNextSlideAsync)",
                PptMode.SlideShow,
                CpModule.PptOverlays,
                RecoveryAttempts: 1,
                RecoveryDelayMs: 200,
                ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(Wn),
                cancellationToken: cancellationToken
            );
            // An empty size means the COM read failed; the call waits 200 ms and returns without
            // redrawing, leaving the next slide event to try again.
            if (slideSize == SizeF.Empty)
            {
                //wait for the com object to get ready
                await Task.Delay(RecoveryDelayMs, cancellationToken);
                return;//go to next attempt
            }

            var sldShwWindow = await ComSafeExecutor.ExecuteAsync(
                () => (IntPtr)Wn.HWND,
                () => IntPtr.Zero, //Return empty if the com object is null so it can for loop in next attempt
                "Get SlideShowWindow.HWND (ShowNextSlideAsync)",
                PptMode.SlideShow,
                CpModule.PptOverlays,
                RecoveryAttempts: 1,
                RecoveryDelayMs: 200,
                ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(Wn),
                cancellationToken: cancellationToken
                );
            // Same as above for the window handle; a zero handle would make the shape transform
            // below meaningless.
            if(sldShwWindow == IntPtr.Zero)
            {
                //wait for the com object to get ready
                await Task.Delay(RecoveryDelayMs, cancellationToken);
                return;//go to next attempt
            }

            // Get slide reference.
            Slide slide = await ComSafeExecutor.ExecuteAsync(
                () => Wn.View.Slide,
                () => null, //Return empty if the com object is null so it can for loop in next attempt
                "Get Slide (ShowNextSlideAsync)",
                PptMode.SlideShow,
                CpModule.PptOverlays,
                RecoveryAttempts: 1,
                RecoveryDelayMs: 200,
                ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(Wn),
                cancellationToken: cancellationToken
            );
            if (slide == null)
            {
                //wait for the com object to get ready
                await Task.Delay(RecoveryDelayMs, cancellationToken);
                return;
            }

            // update Start Activity (Play) button
            var shape = ComSafeExecutor.Execute(
                () => slide.GetActivityButton(),
                () => null, //Return empty if the com object is null so it can for loop in next attempt
                "Get activity button (ShowNextSlideAsync)",
                PptMode.SlideShow,
                CpModule.PptOverlays,
                RecoveryAttempts: 2,
                RecoveryDelayMs: 100,
                ValidateBeforeCall: () => slide != null
            );

            // Update webview slideinfo
            try
            {
                var slideInfo = _pptStateService.GetSlideInfo();
                var msg = new RootPayload()
                {
                    Type = PayloadStatus.WV_UPDATE_SLIDE_INFO,
                    Data = Clsmgr.ActivityManager.Instance.ToJson(slideInfo),
                };
                _showWebViewService.PostWebMessage(msg);
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"ShowNextSlideAsync: Failed to post web message: {ex}");
            }

            // A slide without an activity button hides the activity view and, unless the audience
            // slide viewer is on, stops background slide processing.
            if (shape is null)
            {
                _activityView.Hide();
                if (!isShowAudienceSlideViewer)
                {
                    // With the audience slide viewer on, processing keeps running on slides
                    // without activities.
                    _slideManagerService.SlideProcessingService.StopProcessing(); // stop all processing
                }
                return;
            }

            // Get clicked activity
            var getActivityFn = new Func<Activity>(() => shape.GetActivity());
            var clickedActivity = ComSafeExecutor.Execute(
                getActivityFn,
                () => null, //Return empty if the com object is null so it can for loop in next attempt
                "Get activity from shape (ShowNextSlideAsync)",
                PptMode.SlideShow,
                CpModule.PptOverlays,
                RecoveryAttempts: 1,
                RecoveryDelayMs: 50,
                ValidateBeforeCall: () => shape != null
            );

            if (clickedActivity == null)
            {
                // No activity found on this slide - this is normal, continue without activity
                LogService.LogDebug("No activity found on slide, continuing without interactive elements");
                return;
            }

            if (!isShowAudienceSlideViewer)
            {
                LogService.LogDebug($"[QUESTION_SLIDE] Starting non-blocking processing for question slide: {slide?.SlideID}");
                // Start processing in background without blocking UI setup
                _ = Task.Run(async () =>
                {
                    try
                    {
                        LogService.LogDebug($"[QUESTION_SLIDE] Background processing initiated for slide: {slide?.SlideID}");
                        // Add a small delay to ensure the run button has been rendered
                        // before we start looking for it
                        await Task.Delay(25);
                        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                        {
                            var processingTask = Task.Run(() =>
                            {
                                try
                                {
                                    LogService.LogDebug($"[QUESTION_SLIDE] Starting slide processing for slide: {slide?.SlideID}");
                                    _slideManagerService.SlideProcessingService.StartProcessing(_slideShowWindow);
                                    LogService.LogDebug($"[QUESTION_SLIDE] Slide processing completed for slide: {slide?.SlideID}");
                                }
                                catch (Exception ex)
                                {
                                    LogService.LogDebug($"[QUESTION_SLIDE] Slide processing failed for slide {slide?.SlideID}: {ex.Message}");
                                }
                            });

                            try
                            {
                                // Wait for processing at most 2 seconds
                                var completedTask = await Task.WhenAny(processingTask, Task.Delay(2000, cts.Token));
                                if (completedTask == processingTask)
                                {
                                    await processingTask;
                                }
                                else
                                {
                                    LogService.LogDebug($"[QUESTION_SLIDE] Processing timeout for slide {slide?.SlideID} - continuing without waiting");
                                }
                            }
                            catch (TimeoutException)
                            {
                                LogService.LogDebug($"[QUESTION_SLIDE] TimeoutException for slide {slide?.SlideID} - continuing without waiting");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogService.LogDebug($"[QUESTION_SLIDE] Background processing setup failed for slide {slide?.SlideID}: {ex.Message}");
                    }
                });
            }

            try
            {
                _slideManagerService.SetCurrentActivityAndSlide(clickedActivity, slide);
            }
            catch (Exception ex)
            {
                LogService.LogDebug("Failed to set current activity and slide: " + ex.Message);
            }

            // Draw activity
            if (_activityView != null)
            {
                // get original rect
                var rect = shape.TransformShape(sldShwWindow, slideSize.Width, slideSize.Height);

                // Load activity view
                var image = Clsmgr.ActivityManager.Instance.GetImage(clickedActivity.ActivityType, clickedActivity.ActivityBase.ActivityId, clickedActivity.IsLocked, clickedActivity.IsQuizMode);
                var vm = SimpleIoc.Default.GetInstance<ActivitySlideShowControlViewModel>();
                try
                {
                    // Opacity drops to 0 while image, activity and position change, and returns to
                    // 1 only after Load, so the old image never shows at the new place.
                    vm.ImageOpacity = 0;
                    vm.Image = image;
                    vm.Activity = clickedActivity;
                    _activityView.Load(rect);
                    vm.ImageOpacity = 1;
                    // During a session focus goes to the slideshow when idle, and to the web view
                    // while an activity runs so it can take input.
                    if (Clsmgr.ActivityManager.Instance.IsSessionStarted)
                    {
                        if (!Clsmgr.ActivityManager.Instance.IsActivityInProgress)
                        {
                            _slideManagerService.FocusSlideShowWin();
                        }
                        else
                        {
                            _showWebViewService.FocusWebViewWindow();
                        }
                    }
                    if (Clsmgr.ActivityManager.Instance.IsSessionStarted)
                    {
                        try
                        {
                            if (vm.GetWebViewService() != null)
                            {
                                await vm.Check();
                            }
                        }
                        catch (NullReferenceException nre)
                        {
                            LogService.LogError($"vm.Check() exception.", nre, $"vm.Check()", PptMode.SlideShow, CpModule.PptGeneral, new { _slideManagerService, clickedActivity, vm, _activityView });
                        }
                    }
                    // Shown again only if hidden, since the view may have been hidden on a slide
                    // without an activity.
                    if (_activityView.Visibility == System.Windows.Visibility.Hidden || _activityView.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        try
                        {
                            _activityView.Show();
                        }
                        catch (Exception ex)
                        {
                            LogService.LogDebug($"ShowNextSlideAsync: Failed to show activity view: {ex}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogDebug($"ShowNextSlideAsync: Error updating activity view: {ex}");
                }
            }
        }

        private void TimerViewModel_OnButtonClickEvent(object sender, EventArgs e)
        {
            // set class code to label-only
            _staHelper.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var viewModel = _classCodeView.DataContext as ClassCodeVeiwModel;
                    // Set to false rather than toggled, because the value may be null.
                    viewModel.ShowTimer = false; // `!viewModel.ShowTimer` fails if ShowTimer is null
                }
                catch { }
            }));
        }

        private void WebView_WebViewVisibilityChanged(WebviewVisibilityChanged ea)
        {
            try
            {
                if (ea.IsVisible && _showToolBar)
                {
                    _staHelper.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try { _toolbarView?.Show(); }
                        catch { }
                        try 
                        { 
                            // Focus goes back to the slideshow after the toolbar shows, so the web
                            // view appearing does not steal slide navigation.
                            if (_slideShowWindowHwnd != System.IntPtr.Zero)
                                User32.SetFocus(_slideShowWindowHwnd); 
                        }
                        catch { }
                    }));
                }
                else
                {
                    _staHelper.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        { _toolbarView?.Hide(); }
                        catch { }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
        }

        
        /// <summary>
        /// Shows the overlay windows atop the current slideshow.
        /// Executes all UI operations on the STA dispatcher to avoid re-entrant WM_PAINT/focus race conditions.
        /// </summary>
        /// <param name="calledByIsChildClassExistenceChangedEvent">Whether called from IsChildClassExistenceChanged event</param>
        public void ShowOverlays(bool calledByIsChildClassExistenceChangedEvent = false)
        {      
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }
            
            // Hop onto STA dispatcher - this is critical since views are STA-affined WPF windows
            // Marshalling Show/SetParent/SetForegroundWindow here eliminates:
            // - Re-entrant WM_PAINT on non-STA threads
            // - focus theft races
            // - occasional hangs/crashes tied to foreign-thread GDI painting
            _staHelper.Dispatcher.BeginInvoke(new Action<bool>((bool calledByEvent) =>
            {
                if (_showToolBar && !_disableInkOverlay)
                {
                    _inkingOverlayWindow?.Show();
                }

                if (calledByEvent)
                {
                    Slide currentSlide = ComSafeExecutor.Execute(() => _slideShowWindow.View.Slide,
                        () => null, "Get Slide (ShowOverlays)", PptMode.SlideShow, CpModule.PptOverlays,
                        RecoveryAttempts: 1, RecoveryDelayMs: 200,
                        ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));

                    // Try to get a fresh SlideShowWindow if null.
                    if (currentSlide == null)
                    {
                        try
                        {
                            SlideShowWindow currentSlideshow = PowerpointUtility.GetActiveSlideShowWindow();
                            if (currentSlideshow != null)
                            {
                                _slideShowWindow = currentSlideshow;
                                currentSlide = ComSafeExecutor.Execute(() => _slideShowWindow.View.Slide,
                                    () => null, "Get Slide from active window (ShowOverlays)", PptMode.SlideShow, CpModule.PptOverlays,
                                    RecoveryAttempts: 1, RecoveryDelayMs: 200,
                                    ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));
                            }
                        }
                        catch { }
                    }

                    // Only show the activity view if the slide has an activity button
                    if (currentSlide != null && currentSlide.GetActivityButton() != null)
                    {                 
                        _activityView?.Show();
                        SetParent(_activityView);
                    }
                }

                // Show toolbar
                if (_showToolBar &calledByEvent)
                {
                    _toolbarView?.Show();
                }

                // Show class code view.
                _classCodeView?.Show();
                
                // Set parent on STA dispatcher
                SetParent(_classCodeView);

                // Attach owner reliably
                _toolbarView?.SetParent(new System.Windows.Interop.WindowInteropHelper(_inkingOverlayWindow).Handle);

                // Force focus back to PowerPoint to prevent focus loss after toolbar show
                if (_slideShowWindowHwnd != System.IntPtr.Zero)
                    User32.SetFocus(_slideShowWindowHwnd);
            }), new object[] { calledByIsChildClassExistenceChangedEvent });
        }
        
        /// <summary>
        /// Hides all overlays.
        /// Executes all UI operations on the STA dispatcher to avoid re-entrant WM_PAINT/focus race conditions.
        /// </summary>
        public void HideOverlays()
        {       
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }
            
            // Hop onto STA dispatcher - this is critical since views are STA-affined WPF windows
            _staHelper.Dispatcher.BeginInvoke(new Action(() =>
            {            
                try { _inkingOverlayWindow?.Hide(); } catch { }
                try { _toolbarView?.Hide(); } catch { }
                try { _classCodeView?.Hide(); } catch { }
                try { _activityView?.Hide(); } catch { }
            }));
        }
        
        /// <summary>
        /// Closes all windows using STA dispatcher invocation.
        /// Shutdown operations should happen on the STA thread, not background threads.
        /// </summary>
        internal async Task CloseAllWindows()
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }
            
            // Hop onto STA dispatcher and wait - ensures windows destroyed on correct thread
            await _staHelper.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    LogService.LogDebug("Disposing activity view");
                    _activityView?.Close();

                    LogService.LogDebug("Disposing class code label view");
                    if (_showClassCode)
                    {
                        LogService.LogInfo("[S] Class code label disappeared");
                    }
                    (_classCodeView?.DataContext as ClassCodeVeiwModel)?.UnRegisterMessages();
                    _classCodeView?.Close();

                    LogService.LogDebug("Disposing toolbar view");
                    if (_showToolBar)
                    {
                        LogService.LogInfo("[S] Toolbar disappeared");
                    }
                    _toolbarView?.Close();
                }
                catch { } // Best effort during shutdown
            }, DispatcherPriority.Send);
        }

        internal async Task CloseActivityViewAndLabel()
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }
            
            LogService.LogDebug("Closing activity view and label");

            if (_staHelper == null)
            {
                // The STA helper is set only in Initialize, so closing before that leaves nothing
                // to close.
                return; //null if user directly clicks <x> PowerPoint close button on slide 1
            }

            // Hop onto STA dispatcher and wait - ensures windows destroyed on correct thread
            await _staHelper.Dispatcher.InvokeAsync(() =>
            {           
                try
                {
                    LogService.LogDebug("Disposing activity view");
                    _activityView?.Close();
                    if (_showClassCode) LogService.LogInfo("[S] Classcode dissappeard", logInteraction: false);

                    LogService.LogDebug("Disposing class code label view");
                    if (_showClassCode)
                    {
                        LogService.LogInfo("[S] Class code label disappeared");
                    }   
                    _classCodeView?.Close();
                }
                catch { } // Best effort during shutdown
            }, DispatcherPriority.Send);
        }
        
        /// <summary>
        /// Disposes overlay resources using STA-affined cleanup.
        /// WPF windows must be closed on the thread where they were created (STA thread).
        /// </summary>
        /// <param name="Pres">The first opened PowerPoint instance.</param>
        public async Task DisposeOverlays(Presentation Pres)
        {           
            // Only _isShuttingDown is checked, so a call after a previous successful dispose is
            // not rejected here.
            if (_isShuttingDown)
            {
                return;
            }
            
            try
            {
                LogService.LogDebug("Disposing overlays...");
                
                // Clean shutdown of overlays
                LogService.LogDebug(nameof(SlideShowOverlaysService) + ".DisposeOverlays: ShowOverlays(activityTask)");
                // Overlays are shown before the ink is saved, possibly so hidden overlays are
                // visible again; ShowOverlays only queues its work on the STA dispatcher and
                // returns at once, and it does so only while the flag below is not yet set.
                ShowOverlays();
                _isShuttingDown = true;

                try
                {
                    if (_slideShowTracker != null)
                    {
                        // Marking disposed here makes every guard that checks _isDisposed return
                        // from now on, even though _isShuttingDown is reset in the finally block.
                        _isDisposed = true; // Mark disposed to prevent reentry from other threads if possible
                        _slideShowTracker.Stop();
                        _slideShowTracker.Dispose();
                    }
                }
                catch (MissingMethodException mme)
                {
                    LogService.LogDebug("SlideShowTracker.Stop()/Dispose() not available or failed: " + mme.Message);
                }
                catch (Exception ex)
                {
                    LogService.LogDebug("Error disposing SlideShowTracker: " + ex.Message);
                }
                
                try
                {
                    _pptWindowTracker?.Stop();
                    try { _pptWindowTracker?.Dispose(); }
                    catch (MissingMethodException mme)
                    {
                        LogService.LogDebug("PptWindowTracker.Dispose() not available: " + mme.Message);
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogDebug("Error disposing PptWindowTracker: " + ex.Message);
                }
                                          
                // Memory diagnostics BEFORE cleanup
                long ownedFormsBefore = -1;
                long handlesBefore = -1;
                try
                {
                    var proc = System.Diagnostics.Process.GetCurrentProcess();
                    handlesBefore = proc.HandleCount;
                    ownedFormsBefore = System.Windows.Forms.Application.OpenForms.Count;
                    LogService.LogDebug($"[MEMORY] BEFORE cleanup - Handles: {handlesBefore}, OwnedForms: {ownedFormsBefore}, WorkingSet: {proc.WorkingSet64 / 1048576}MB");
                }
                catch (Exception diagEx)
                {
                    LogService.LogError("[MEMORY] Failed to get BEFORE cleanup diagnostics", diagEx, "DisposeOverlays.Before", PptMode.SlideShow, CpModule.PptOverlays);
                }
                   
                // === PHASE B: PROTECTED INK SAVE ===
                // CRITICAL: Save ink data to slides BEFORE any cleanup
                // This ensures newly drawn ink strokes are captured while the annotation buffer is intact.
                try
                {
                    LogService.LogDebug("[MEMORY_FIX] Protected ink data save started on OverlaySTA");
                
                    if (_inkingOverlayDataService != null)
                    {
                        // Ink is saved synchronously before any window is disposed, because the
                        // views are torn down afterwards on another task and their data would be
                        // gone.
                        _inkingOverlayDataService.SaveInkDataToSlides(Pres);
                        LogService.LogDebug("[MEMORY_FIX] Protected ink data saved successfully");
                    }
                    else
                    {
                        LogService.LogDebug("[DIAGNOSTIC] InkingOverlayDataService is null, nothing to save");
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogDebug($"[MEMORY_FIX] Protected ink save failed: {ex.GetType().Name}: {ex.Message}");
                }
          
                // === PHASE D: UI DISPOSAL (Async) ===
                // BACKGROUND UI CLEANUP: Don't wait - these are memory freeing operations
                // The file save is already complete, so these can run in background
                var uiCleanupTask = Task.Run(async () =>
                {
                    try
                    {
                        LogService.LogDebug("[DIAGNOSTIC] Background UI cleanup task started");
                        
                        // Check dispatcher state before invoking
                        try
                        {
                            bool isShuttingDown = _staHelper?.Dispatcher?.HasShutdownStarted ?? true;
                            bool isShutDown = _staHelper?.Dispatcher?.HasShutdownFinished ?? true;
                            LogService.LogDebug($"[DIAGNOSTIC] OverlaySTA Dispatcher state before background cleanup: " +
                                           $"HasShutdownStarted={isShuttingDown}, " +
                                           $"HasShutdownFinished={isShutDown}");
                        }
                        catch (Exception stateEx)
                        {
                            LogService.LogDebug($"[DIAGNOSTIC] Failed to read dispatcher state: {stateEx.Message}");
                        }
                        
                        // Use CancellationTokenSource to respect the dispatch call's timeout
                        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
                        {
                            LogService.LogDebug("[DIAGNOSTIC] Attempting to invoke background cleanup on OverlaySTA dispatcher...");
                            // Background priority lets pending input and render work finish before
                            // the views are disposed; the 3-second token cancels the call if it
                            // has not started by then, and the TaskCanceledException is caught
                            // below.
                            await _staHelper.Dispatcher.InvokeAsync(() =>
                            {
                                try
                                {
                                    LogService.LogDebug("[MEMORY_FIX] Background UI cleanup started on OverlaySTA");
                                    
                                    // Save toolbar state BEFORE closing the window
                                    try
                                    {
                                        var toolbarState = _toolbarView?.GetToolbarState() ?? _configService.GetConfig()?.ToolbarState;
                                        if (toolbarState != null)
                                        {
                                            // The font size lives on the shared bounding-box
                                            // properties rather than in the toolbar state, so it
                                            // is copied in before saving; Initialize only reads it
                                            // back when it is 8 or more.
                                            toolbarState.FontSize = _boundingBoxHandleProperties.TextFontSize;
                                            _configService.GetConfig().ToolbarState = toolbarState;
                                            _configService.SaveConfig();
                                        }
                                    }
                                    catch (Exception stateEx)
                                    {
                                        LogService.LogDebug($"[MEMORY_FIX] Toolbar state save failed: {stateEx.Message}");
                                    }
                                    
                                    // Dispose UI components in background
                                    _activityView?.Dispose();
                                    _classCodeView?.Dispose();
                                    _toolbarView?.Dispose();
                                    _inkingOverlayWindow?.Dispose();
                                    
                                    LogService.LogDebug("[MEMORY_FIX] Background UI cleanup completed");
                                }
                                catch (Exception ex)
                                {
                                    LogService.LogDebug($"[MEMORY_FIX] Background UI cleanup failed: {ex.Message}");
                                }
                            }, DispatcherPriority.Background, cts.Token);
                            LogService.LogDebug("[DIAGNOSTIC] Background cleanup dispatcher invocation completed");
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        LogService.LogDebug("[DIAGNOSTIC] Background UI cleanup was cancelled (timeout)");
                    }
                    catch (Exception ex)
                    {
                        LogService.LogDebug($"[MEMORY_FIX] Background UI cleanup task failed: {ex.GetType().Name}: {ex.Message}");
                    }
                });
                
                // === PHASE D2: SHUTDOWN STA DISPATCHER ===
                // Shutdown dispatcher in background so it doesn't block
                _ = uiCleanupTask.ContinueWith(t =>
                {
                    try
                    {
                        // The shutdown follows the background cleanup above, so the views are
                        // disposed and the toolbar state saved before the dispatcher stops.
                        _staHelper.Dispatcher.InvokeShutdown();
                        LogService.LogDebug("[MEMORY_FIX] STAHelper dispatcher shutdown completed");
                    }
                    catch (Exception ex)
                    {
                        LogService.LogDebug($"[MEMORY_FIX] STAHelper dispatcher shutdown failed: {ex.Message}");
                    }
                });
                
                // === PHASE E: POST-CLEANUP MEMORY DIAGNOSTICS ===
                try
                {
                    var proc = System.Diagnostics.Process.GetCurrentProcess();
                    long handlesAfter = proc.HandleCount;
                    long ownedFormsAfter = System.Windows.Forms.Application.OpenForms.Count;
                    long workingSetAfter = proc.WorkingSet64 / 1048576;
                    
                    LogService.LogDebug($"[MEMORY] AFTER cleanup - Handles: {handlesAfter}, OwnedForms: {ownedFormsAfter}, WorkingSet: {workingSetAfter}MB");
                    LogService.LogDebug($"[MEMORY] DELTA - Handles: {handlesAfter - handlesBefore}, OwnedForms: {ownedFormsAfter - ownedFormsBefore}");                
                }
                catch (Exception diagEx)
                {
                    LogService.LogError("[MEMORY] Failed to get AFTER cleanup diagnostics", diagEx, "DisposeOverlays.After", PptMode.SlideShow, CpModule.PptOverlays);
                }
                
                LogService.LogDebug("Overlay disposal completed successfully using async approach");
            }
            catch (Exception ex)
            {
                LogService.LogError($"Critical error during overlay disposal", ex, nameof(DisposeOverlays), PptMode.SlideShow, CpModule.PptOverlays);
            }
            finally
            {
                // The flag is cleared even after a successful dispose, so a later call runs the
                // whole sequence again; only concurrent re-entry while a dispose is in progress is
                // blocked.
                _isShuttingDown = false; // Reset flag
            }
        }

        /// <summary>
        /// Sets given window as a child of the current SlideShowWindow.
        /// </summary>
        /// <param name="window">Target window.</param>
        private void SetParent(Window window)
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }

            try
            {
                // Ensure owner is set only once per window lifecycle to avoid reentrant layout/hook interactions
                if (!_isParentSet)
                {
                    if (_showToolBar && !_disableInkOverlay)
                    {
                        // Owned window - stroke canvas will be made TOPMOST by tracking logic
                        if (window != null && window.Owner == null)
                            window.Owner = this._inkingOverlayWindow;
                    }
                    else
                    {
                        // Fallback to direct PowerPoint owner
                        // Fetch validity fresh using try-catch
                        IntPtr pptWindow = IntPtr.Zero;
                        try 
                        {
                            SlideShowWindow activeShow = PowerpointUtility.GetActiveSlideShowWindow();
                            if (activeShow != null)
                            {
                                // Finding an active slideshow here replaces the tracked window for
                                // the whole service, not only for this owner assignment.
                                _slideShowWindow = activeShow;
                                pptWindow = ComSafeExecutor.Execute(() => (IntPtr)_slideShowWindow.HWND,
                                    () => IntPtr.Zero, "Get SlideShowWindow.HWND (SetParent)", PptMode.SlideShow, CpModule.PptOverlays,
                                    RecoveryAttempts: 1, RecoveryDelayMs: 200,
                                    ValidateBeforeCall: () => PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow));
                            }
                        }
                        catch (COMException cox)
                        {
                            LogService.LogDebug(cox.ToString());
                            // ignored
                        }
                        
                        var helper = new WindowInteropHelper(window);
                        // If no active slideshow was found the owner is set to IntPtr.Zero, which
                        // leaves the window without an owner.
                        helper.Owner = pptWindow;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }
        }

        private void SlideShowTracker_PpChildClassExistenceChanged(object sender, bool isExist)
        {
            if (isExist)
            {
                LogService.LogDebug($"{nameof(SlideShowTracker_PpChildClassExistenceChanged)}: HideOverlays()");
                // A PowerPoint child window such as a dialog has appeared, so the overlays hide to
                // avoid covering it and show again when it closes.
                try
                {
                    HideOverlays();
                }
                catch (Exception ex)
                {
                    LogService.LogDebug($"ERROR: {ex}");
                }
            }
            else
            {
                LogService.LogDebug($"{nameof(SlideShowTracker_PpChildClassExistenceChanged)}: ShowOverlays()");
                try
                {
                    ShowOverlays(calledByIsChildClassExistenceChangedEvent: true);
                }
                catch (COMException cex)
                {
                    LogService.LogDebug(cex.ToString());
                }
                catch (Exception ex)
                {
                    LogService.LogDebug($"ERROR: {ex}");
                }
            }
        }
        private void SlideShowTracker_PpOpticalZoomClassExistenceChanged(object sender, bool isExist)
        {
            if (isExist)
            {
                HideOverlays();
            }
            else
            {
                try
                {
                    ShowOverlays(calledByIsChildClassExistenceChangedEvent: true);
                }
                catch (COMException cex)
                {
                    LogService.LogDebug(cex.ToString());
                }
            }
        }


        /// <summary>
        /// Handles notification from SlideShowTracker that the SlideShowWindow became invalid (detached/disposed).
        /// Delegates to the existing recovery logic.
        /// </summary>
        private void SlideShowTracker_SlideShowWindowInvalid(object sender, EventArgs e)
        {
            LogService.LogWarning("[SlideShowTracker] SlideShowWindow invalid detected by PropertyChangedTracker. Triggering recovery check.");
            CheckAndShutdownIfWindowInvalid();
        }

        #region interaction
        /// <summary>
        /// Shows activity view on slide
        /// </summary>
        internal void ShowToolbarAndActivityView()
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }

            // Guard against >>> reentrant UI churn a) before dispatcher exists or b) before overlays are ready.
            if (_staHelper == null || !_overlaysInitialized)
            {
                return;
            }

            // Marshall to staHelper's Dispatcher —  COM callbacks fire on main UI thread
            _staHelper?.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetParent(_activityView);
                SetParent(_classCodeView);
               
                // Set after both calls so the activity view and class code get their owner in this
                // pass; every later SetParent becomes a no-op.
                _isParentSet = true;
                // Return focus to PowerPoint window instead of CalvoDor overlays
                // This prevents focus stealing that would require clicking back on the slideshow to exit
                if (_slideShowWindowHwnd != System.IntPtr.Zero)
                    User32.SetFocus(_slideShowWindowHwnd);
            }));
        }

        /// <summary>
        /// Display timer on label portion of calvodor overlay
        /// </summary>
        internal void ShowTimer()
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }

            if (_classCodeView == null)
            {
                return;
            }
            // Guard against >>> reentrant UI churn a) before dispatcher exists or b) before overlays are ready.
            if (_staHelper == null || !_overlaysInitialized)
            {
                return;
            }

            // Marshall to staHelper's Dispatcher —  COM callbacks fire on main UI thread
            _staHelper?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = _classCodeView.DataContext as ClassCodeVeiwModel;
                // Set to true rather than toggled, because the value may be null.
                viewModel.ShowTimer = true; // `!viewModel.ShowTimer` fails if ShowTimer is null
            }));
        }

        /// <summary>
        /// Display class code on label portion of calvodor overlay
        /// </summary>
        internal void HideTimer()
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }

            if (_classCodeView == null)
            {
                return;
            }
            // Guard against >>> reentrant UI churn a) before dispatcher exists or b) before overlays are ready.
            if (_staHelper == null || !_overlaysInitialized)
            {
                return;
            }

            // Marshall to staHelper's Dispatcher —  COM callbacks fire on main UI thread
            _staHelper?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = _classCodeView.DataContext as ClassCodeVeiwModel;
                viewModel.ExecuteShowTimerViewCommand();
            }));
        }
        
        /// <summary>
        /// Displays a onboarding web view for first time comer.
        /// This will show a Slide that explains slide show actions such as gestures, class code, or text mode.
        /// You can also decide to continue and click the play button to continue.
        /// The <see cref="PayloadStatus.CP_ONBOARDING_BEFORE_FIRST_SLIDESHOW"/> message is sent to the webview.
        /// This kind of tutorial URL will be loaded: `${Constants.HTML_PATH}/slideshow/before-first-slideshow/index.html`
        /// </summary>
        private void ShowOnBoardingForFirstTimeSlideShow()
        {
            if (_isShuttingDown || _isDisposed)
            {
                return;
            }
            
            LogService.LogDebug(nameof(ShowOnBoardingForFirstTimeSlideShow));

            var msg = new RootPayload()
            {
                Type = PayloadStatus.CP_ONBOARDING_BEFORE_FIRST_SLIDESHOW,
                Data = Clsmgr.ActivityManager.Instance.ToJson("slideshow_onboarding"),
            };
            // Sent only for users flagged before their first slideshow; the web view takes focus
            // when ready.
            _showWebViewService.PostWebMessage(msg,
                isAddPrefix: true,
                openMode: WebViewOpenMode.None,
                ignoreCondition: NetworkStatus.Available,
                isShowSimpleErrorMessage: false,
                focusWhenWebviewReady: true);
        }
        #endregion
        
        #region Window State Management

        /// <summary>
        /// Checks whether the current SlideShowWindow is still valid. If not, tries a few times to
        /// pick up the active slideshow window and shuts the overlays down when that fails.
        /// </summary>
        /// <returns>True if the overlays are shutting down.</returns>
        private bool CheckAndShutdownIfWindowInvalid()
        {
            // While a shutdown is in progress or after one, the window is treated as lost, so
            // callers stop their slide work.
            if (_isShuttingDown || _isDisposed)
            {
                return true;
            }

            if (!PowerpointUtility.IsSlideShowWindowValid(_slideShowWindow))
            {
                LogService.LogWarning("[GlobalShutdown] SlideShowWindow is not valid. Attempting recovery.");
                // The counter is reset on every invalid detection, so each detection gets up to 3
                // tries, blocking the caller for up to 3 x 200 ms = 600 ms before it gives up.
                _recoveryAttempts = 0;
                while (_recoveryAttempts < MaxRecoveryAttempts)
                {
                    SlideShowWindow activeSlideShowWindow = PowerpointUtility.GetActiveSlideShowWindow();
                    if (activeSlideShowWindow != null && PowerpointUtility.IsSlideShowWindowValid(activeSlideShowWindow))
                    {
                        LogService.LogInfo("[GlobalShutdown] Successfully recovered SlideShowWindow. Reattaching overlays/trackers.", logInteraction: false);
                        _slideShowWindow = activeSlideShowWindow;
                        return false;
                    }
                    // Thread.Sleep blocks the calling thread, which may be the STA dispatcher when
                    // called from ShowNextSlide, so the 600 ms worst case freezes overlay UI.
                    Thread.Sleep(RecoveryDelayMs);
                    _recoveryAttempts++;
                }
                LogService.LogWarning("[GlobalShutdown] Could not recover SlideShowWindow after retries. Triggering emergency shutdown.");
                EmergencyShutdown();
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Cleans up overlays and trackers, releasing COM references.
        /// Called when the slideshow window cannot be recovered.
        /// </summary>
        private void EmergencyShutdown()
        {
            if (_isShuttingDown || _isDisposed) return;
            // The flag is never reset here, so after an emergency shutdown every guarded method
            // returns early for the rest of this instance; DisposeOverlays still runs at the show's
            // end, saving the ink and shutting the dispatcher down.
            _isDisposed = true;          
            try
            {
                LogService.LogDebug("[EmergencyShutdown] Stopping and disposing overlays, trackers, and timers.");           
                // Stop and release trackers
                _slideShowTracker?.Stop();
                _slideShowTracker?.Dispose();
                _slideShowTracker = null;
                LogService.LogDebug("SlideShowTracker disposed successfully.");
               
                _pptWindowTracker?.Stop();
                try
                {
                    _pptWindowTracker?.Dispose();
                }
                catch (MissingMethodException mme)
                {
                    LogService.LogDebug("PptWindowTracker.Dispose() not available: " + mme.Message);
                }
                _pptWindowTracker = null;
                LogService.LogDebug("PptWindowTracker disposed successfully.");

                // CRITICAL: Marshal overlay disposal to OverlaySTA thread
                // Overlay views are WPF windows that must be closed on the thread that created them
                if (_staHelper?.Dispatcher != null)
                {
                    // The views are captured in locals because the fields are set to null right
                    // after the dispatch is queued; the queued action must still reach the old
                    // instances.
                    var inkingOverlayWindow = _inkingOverlayWindow;
                    var toolbarView = _toolbarView;
                    var activityView = _activityView;
                    var classCodeView = _classCodeView;
                    try
                    {
                        // BeginInvoke does not wait, so the fields are cleared before the windows
                        // are actually disposed on the STA thread.
                        _staHelper.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                LogService.LogDebug("[EmergencyShutdown] Disposing WPF UI components on OverlaySTA thread");
                                inkingOverlayWindow?.Dispose();
                                LogService.LogDebug("InkingOverlayWindow disposed successfully.");
                                toolbarView?.Dispose();
                                LogService.LogDebug("ToolbarView disposed successfully.");
                                activityView?.Dispose();
                                LogService.LogDebug("ActivityView disposed successfully.");
                                classCodeView?.Dispose();
                                LogService.LogDebug("ClassCodeView disposed successfully.");
                            }
                            catch (Exception ex2)
                            {
                                LogService.LogError("[EmergencyShutdown] Error disposing UI components on dispatcher thread", ex2, "EmergencyShutdown.UIDisposal", PptMode.SlideShow, CpModule.PptOverlays);
                            }
                        }), System.Windows.Threading.DispatcherPriority.Send);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError("[EmergencyShutdown] Failed to dispatch UI disposal to OverlaySTA thread", ex, "EmergencyShutdown.Dispatch", PptMode.SlideShow, CpModule.PptOverlays);
                    }
                }
                else
                {
                    LogService.LogWarning("[EmergencyShutdown] STAHelper dispatcher is null, cannot dispose UI components on correct thread");
                }

                _inkingOverlayWindow = null;
                _toolbarView = null;
                _activityView = null;
                _classCodeView = null;
            }
            catch (Exception ex)
            {
                LogService.LogError($"[EmergencyShutdown] Exception during emergency shutdown", ex, nameof(EmergencyShutdown), PptMode.SlideShow, CpModule.PptOverlays);
            }
        }   
        #endregion
    }
}
