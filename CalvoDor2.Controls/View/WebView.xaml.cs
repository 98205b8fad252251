/*
 * Hosts a WebView2 browser in a WPF window that is positioned against a presentation window given
 * by a native handle. Loading the window starts InitializeAsync, which creates a browser
 * environment, attaches the core and navigates to the configured URL. Readiness is reported when
 * DOMContentLoaded fires, and every failure path broadcasts a Webview2InitializationMessage with
 * IsPreparing false, so listeners stop waiting in either case. RegisterEvent and PostMessage
 * exchange string messages with the page, and ShowOwnerCenter stores the layout flags that the
 * size, state and visibility handlers reuse whenever they reposition the window. Dispose unhooks
 * every handler, disposes the browser before closing the window, and turns later posts and page
 * events into no-ops.
 */
using CalvoDor2.Controls.Extensions;
using System;
using System.Drawing;
using System.Windows;
using CalvoDor2.Core.Services.Interfaces;
using CalvoDor2.Controls.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Wpf;
using Calvodor2.Logging.Model;
using System.IO;

namespace CalvoDor2.Controls.View
{
    public partial class WebView : IDisposable
    {
        #region variables
        /// <summary>
        /// Native handle this window is positioned against; focus is also handed back to it when
        /// this window hides.
        /// </summary>
        private IntPtr _centerHwnd;
        /// <summary>
        /// This size hint and the four flags below are stored by ShowOwnerCenter and passed
        /// unchanged to every SetWindowSizeAndPosition call made by the event handlers.
        /// </summary>
        private SizeF? _size;

        private bool _isInEditMode = false;
        private bool _isCenterScreen = false;
        private bool _isTimer = false;
        private bool _isSlideShowOnBoarding = false;

        private PptMode _mode;
        private string _fileName = "";

        /// <summary>
        /// The single callback for messages from the page; RegisterEvent sets it, and
        /// UnRegisterEvent and Dispose clear it.
        /// </summary>
        private Action<CoreWebView2WebMessageReceivedEventArgs> _webMessageReceivedAction;

        /// <summary>
        /// Checked by PostMessage and the core event handlers, so once set they do nothing.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Cleared when the core becomes ready and set by DOMContentLoaded; the edit-mode instance
        /// reads it after its ten-second wait to detect a page that never loaded.
        /// </summary>
        private bool _isDomContentLoaded = false;

        /// <summary>
        /// Raised from DOMContentLoaded, so subscribers learn that the page itself has loaded, not
        /// merely that the core exists.
        /// </summary>
        public event EventHandler CoreInitialized;
        #endregion

        #region Constuctor
        public WebView(string webviewName, IntPtr centerHwnd, PptMode mode, string fileName)
        {
            InitializeComponent();

            IsVisibleChanged += WebView_IsVisibleChanged;
            StateChanged += WebView_StateChanged;
            SizeChanged += WebView_SizeChanged;

            Loaded += WebView_Loaded;

            // The name "timer" becomes TimerWebviewInstance, which later selects the [S]-prefixed
            // log line; any other name is used as given, and EditModeWebviewInstance enables the
            // load timeout.
            webView.Tag = webviewName == "timer" ? "TimerWebviewInstance" : webviewName;
            // The window carries the same tag as its browser control.
            Tag = webView.Tag;

            _fileName = fileName;

            _mode = mode;

            _centerHwnd = centerHwnd;

            _isDisposed = false;

            LogService.LogDebug($"Ctor: Webview: {webView.Tag}, File: {Path.GetFileName(_fileName)}");
        }

        /// <summary>
        /// Replaces the handle given to the constructor; the next resize, state or visibility
        /// change positions against the new one.
        /// </summary>
        internal void Initialize(IntPtr centerHwnd)
        {
            _centerHwnd = centerHwnd;
        }

        /// <summary>
        /// Message held by InitSource until the navigation it started completes.
        /// </summary>
        private string _message = "";
        #endregion

        #region Window Events
        public IntPtr GetWebViewParent()
        {
            return _centerHwnd;
        }

        /// <summary>
        /// Runs on every Loaded event; being async void, it relies on InitializeAsync catching its
        /// own exceptions.
        /// </summary>
        private async void WebView_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeAsync();
        }

        private void WebView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WindowExtension.SetWindowSizeAndPosition(this, _centerHwnd, _size, _isInEditMode, _isCenterScreen, _isTimer, _isSlideShowOnBoarding);
        }
        /// <summary>
        /// Repositioning is skipped while minimized, so the stored layout is reapplied only on
        /// restore or maximize.
        /// </summary>
        private void WebView_StateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                WindowExtension.SetWindowSizeAndPosition(this, _centerHwnd, _size, _isInEditMode, _isCenterScreen, _isTimer, _isSlideShowOnBoarding);
            }
        }
        /// <summary>
        /// Becoming visible reapplies the stored layout; hiding returns keyboard focus to the
        /// presentation window, ignoring any failure.
        /// </summary>
        private void WebView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (WindowState != WindowState.Minimized)
                {
                    WindowExtension.SetWindowSizeAndPosition(this, _centerHwnd, _size, _isInEditMode, _isCenterScreen, _isTimer, _isSlideShowOnBoarding);
                }
            }
            else
            {
                //put cursor back to presentation
                try
                {
                    User32.SetFocus(_centerHwnd);
                }
                catch { }
           
            }
        }

        /// <summary>
        /// Applies sizing rules for a content size: canMaximize false leaves only minimizing,
        /// isQuickpoll disables the minimize button, and isTimer is not read here.
        /// </summary>
        public void SetWidthAndHeight(double width, double height, bool canMaximize = false, bool isQuickpoll = false, bool addTitleAndBottomBorderHeight = false, bool isTimer = false, bool isTopMost = false)
        {
            ResizeMode = ResizeMode.CanResize;
            Topmost = isTopMost;

            if (!canMaximize)
            {
                ResizeMode = ResizeMode.CanMinimize;
            }

            if (isQuickpoll)
            {
                this.DisableMinimizeButton();
            }
            else
            {
                this.EnableMinimizeButton();
            }

            // NaN lets the browser control stretch to fill the window instead of keeping a fixed
            // size.
            webView.Width = double.NaN;
            webView.Height = double.NaN;

            MinWidth = width;
            Height = height;

            // Here width and height are client sizes and the window chrome is added. Example: 400
            // by 300 with, say, 16 px of side borders and 39 px of top and bottom borders gives a
            // 416 by 339 window.
            if (addTitleAndBottomBorderHeight)
            {
                Width = MinWidth;
                Height += WindowExtension.GetTopAndBottomBorderHeight(this);
                MinHeight = Height;

                Width += WindowExtension.GetLeftAndRightBorderWidth(this);
                MinWidth = Width;

            }
            else
            {
                MinHeight = Height;
            }
            SizeToContent = SizeToContent.Manual;

            // Both minimums are cleared at the end, so the computed size stays but the user can
            // shrink the window below it.
            MinWidth = 0;
            MinHeight = 0;
        }

        /// <summary>
        /// Creates the environment, attaches the core, then sets Source; any stage that yields
        /// nothing broadcasts IsPreparing false and returns before navigation.
        /// </summary>
        private async Task InitializeAsync()
        {
            LogService.LogDebug($"Initialize webview async");
            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
            try
            {
                // Subscribed before the core is created so the completion event cannot be missed.
                webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

                // This browser argument lets page media play without a user gesture.
                CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(
                    additionalBrowserArguments: "--autoplay-policy=no-user-gesture-required"
                    );

                // The fallback yields null, and a null environment is treated below as a failed
                // start.
                var webView2Environment = await ComSafeExecutor.ExecuteAsync(
                    () => CoreWebView2Environment.CreateAsync(null, Utility.GetEnvironmentPathForWebView(), options),
                    () => null,
                    "WebView2Environment.CreateAsync",
                    _mode,
                    CpModule.CpWebviewControl,
                    retries: 1,
                    delayMs: 200);

                if (webView2Environment == null)
                {
                    MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                    {
                        IsPreparing = false
                    });
                    return;
                }

                // The call returns nothing usable, so success is judged afterwards by whether
                // CoreWebView2 exists.
                await ComSafeExecutor.ExecuteAsync(
                    () => webView.EnsureCoreWebView2Async(webView2Environment),
                    () => { }, // Empty callback if it fails
                    "WebView.EnsureCoreWebView2Async",
                    _mode,
                    CpModule.CpWebviewControl,
                    retries: 1,
                    delayMs: 200,
                    shouldExecute: () => webView != null && webView2Environment != null);

                if (webView.CoreWebView2 == null)
                {
                    MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                    {
                        IsPreparing = false
                    });
                    return;
                }

                // Setting Source starts navigation, and DOMContentLoaded later reports readiness;
                // an invalid configured URL throws here and lands in the general catch.
                var uri = new Uri(configService.GetUrlConfig().WebView);
                LogService.LogDebug($"Webview uri: {uri}");
                webView.Source = uri;
            }
            catch (BadImageFormatException badEx) // Debugged in Visual Studio
            {
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
                LogService.LogDebug(badEx.ToString());
                // The loader copy helper runs only on this error path, after the failure has been
                // broadcast and logged.
                Utility.CopyWebview2LoaderDllToInstallationFolderIfNotExist(true);
            }
            catch (Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException ex)
            {
                // Handle the specific exception for missing WebView2 runtime
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
                LogService.LogError("Webview2 runtime was not found.", ex, nameof(InitializeAsync), _mode, CpModule.CpWebviewControl);

                // Records in config that the runtime is missing, then tells listeners through
                // WebView2RuntimeNotFoundMessage.
                configService.GetConfig().IsWebview2RuntimeInstalled = false;

                MessengerHelper.BroadcastMessage(new WebView2RuntimeNotFoundMessage { });
            }
            catch (COMException comexception) // Runtime does not exist or couldnt be initialized
            {
                LogService.LogDebug(comexception.ToString());
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
            }
            catch (Exception ex)
            {
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
                LogService.LogDebug(ex.ToString());
            }
        }

        /// <summary>
        /// Checks that the core is usable, hooks page events, and for the edit-mode instance arms a
        /// ten-second load watchdog.
        /// </summary>
        private async void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            LogService.LogDebug($"WebView_CoreWebView2InitializationCompleted: {webView.Tag}, File: {Path.GetFileName(_fileName)}");

            if(webView == null)
            {
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
                return;
            }
            try
            {
                // Check if webView is disposed by accessing a simple property
                if (webView.CoreWebView2 == null)
                {
                    LogService.LogDebug("CoreWebView2 is null");
                    MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                    {
                        IsPreparing = false
                    });
                    return;
                }
            }
            catch (ObjectDisposedException ode)
            {
                LogService.LogDebug(ode.ToString());
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
                return;
            }
            // The timer instance logs with the [S] prefix; every other instance logs the plain
            // line.
            if (webView.Tag.ToString() == "TimerWebviewInstance")
            {
                LogService.LogInfo($"[S] Loading DOM for webview instance: {webView.Tag}, File: {Path.GetFileName(_fileName)}", true);
            }
            else
            {
                LogService.LogInfo($"Loading DOM for webview instance: {webView.Tag}, File: {Path.GetFileName(_fileName)}", true);
            }

            try
            {
                // Core WebView2 instance is now ready
                LogService.LogDebug($"CoreWebView2 is initialized: {webView.Tag}");
                // Cleared before DOMContentLoaded is hooked, so the watchdog only sees a load from
                // this initialization.
                _isDomContentLoaded = false;

                webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                webView.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;

                if (webView.Tag.ToString() == "EditModeWebviewInstance")
                {
                    // The handler resumes after ten seconds, during which DOMContentLoaded may
                    // already have set the flag.
                    await Task.Delay(10000);

                    if (!_isDomContentLoaded)
                    {
                        LogService.LogError("EditModeWebviewInstance DOMContentLoaded timeout after 10 seconds", null, nameof(WebView_CoreWebView2InitializationCompleted), _mode, CpModule.CpWebviewControl, new
                        {
                            Tag = webView.Tag?.ToString(),
                            Source = webView.Source?.ToString(),
                            FileName = Path.GetFileName(_fileName)
                        });

                        // On timeout the profile's browsing data is cleared and IsPreparing false
                        // is broadcast, because DOMContentLoaded never sent it.
                        await ComSafeExecutor.ExecuteAsync(
                            () => webView.CoreWebView2.Profile.ClearBrowsingDataAsync(),
                            () => { },
                            "CoreWebView2.Profile.ClearBrowsingDataAsync",
                            _mode,
                            CpModule.CpWebviewControl,
                            retries: 1,
                            delayMs: 200,
                            shouldExecute: () => webView != null && webView.CoreWebView2 != null && webView.CoreWebView2.Profile != null);

                        MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                        {
                            IsPreparing = false
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
                {
                    IsPreparing = false
                });
                LogService.LogDebug(ex.ToString());
            }
        }


        /// <summary>
        /// Only logs the requested URI; the arguments are left unchanged, so WebView2's default
        /// handling applies.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs args)
        {
            if (_isDisposed)
                return;

            LogService.LogDebug("NewWindowRequested: " + args.Uri);
        }

        /// <summary>
        /// Success counterpart of the failure broadcasts: marks the page loaded, sends IsPreparing
        /// false, then raises CoreInitialized.
        /// </summary>
        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs args)
        {
            if (_isDisposed)
                return;

            LogService.LogDebug($"DOMContentLoaded: {webView.Tag}, File: {Path.GetFileName(_fileName)}");

            _isDomContentLoaded = true;

            MessengerHelper.BroadcastMessage(new Webview2InitializationMessage
            {
                IsPreparing = false
            });
            CoreInitialized?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Stores one callback and subscribes the forwarding handler once; a later call replaces the
        /// stored callback.
        /// </summary>
        internal void RegisterEvent(Action<CoreWebView2WebMessageReceivedEventArgs> webMessageReceivedAction)
        {
            _webMessageReceivedAction = webMessageReceivedAction;

            webView.WebMessageReceived -= WebView_WebMessageReceived;
            webView.WebMessageReceived += WebView_WebMessageReceived;
        }

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            _webMessageReceivedAction?.Invoke(e);
        }

        /// <summary>
        /// Detaches forwarding and drops the callback, so messages arriving afterwards reach no
        /// one.
        /// </summary>
        internal void UnRegisterEvent()
        {
            
            webView.WebMessageReceived -= WebView_WebMessageReceived;
            _webMessageReceivedAction = null;


        }

        /// <summary>
        /// Sends a string to the page on the UI thread; logging happens before the disposal check,
        /// so a post after Dispose is still logged but not sent.
        /// </summary>
        internal void PostMessage(string message, bool shouldLog = true, string customLogMessage = "")
        {
            if (shouldLog)
            {
                // An empty custom text means the message itself is logged; a custom text lets
                // callers log something shorter instead.
                if(string.IsNullOrEmpty(customLogMessage))
                {
                    customLogMessage = message;
                }

                LogService.LogDebug($"Webview: {webView.Tag}, File: {Path.GetFileName(_fileName)} PostWebMessage: {customLogMessage}");
            }

            if (_isDisposed)
                return;

            // Calls from other threads are marshalled with synchronous Invoke and re-enter this
            // method on the UI thread, so the caller blocks until the post is done and the message
            // is logged on each pass.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    PostMessage(message, shouldLog, customLogMessage);
                });
                return;
            }

            try
            {
                if (!_isDisposed)
                {
                    ComSafeExecutor.Execute(
                    () => webView?.CoreWebView2?.PostWebMessageAsString(message),
                    () => { }, // Empty callback if it fails
                    "CoreWebView2.PostWebMessageAsString",
                    _mode,
                    CpModule.CpWebviewControl,
                    retries: 1,
                    delayMs: 200,
                    shouldExecute: () => webView != null && webView.CoreWebView2 != null);
                }

            }
            catch (Exception)
            {
                // A failed post logs the full message text, not the custom log text.
                LogService.LogDebug($"Webview: {webView.Tag}, File: {Path.GetFileName(_fileName)} PostWebMessage: {message}");
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// All work happens in Dispose(bool); this entry point only adds SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns at once when already disposed; otherwise it unhooks events, disposes the
        /// browser, then disables and closes the window, in that order.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            try
            {
                if (disposing)
                {
                    LogService.LogDebug($"WebView disposing: {webView.Tag}, File: {Path.GetFileName(_fileName)}");

                    var startTime = DateTime.Now;

                    // Remove Event Handlers
                    {
                        IsVisibleChanged -= WebView_IsVisibleChanged;
                        StateChanged -= WebView_StateChanged;
                        SizeChanged -= WebView_SizeChanged;
                        Loaded -= WebView_Loaded;

                        // Each unsubscription has its own try, so one throwing on an already
                        // disposed control does not skip the rest.
                        try
                        {
                            webView.CoreWebView2InitializationCompleted -= WebView_CoreWebView2InitializationCompleted;
                        }
                        catch { }

                        try
                        {
                            webView.WebMessageReceived -= WebView_WebMessageReceived;
                        }
                        catch { }

                        try
                        {
                            // Core events can only be detached while the core still exists.
                            if(webView != null && webView.CoreWebView2 != null)
                            {
                                webView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                            }
                        }
                        catch { }

                        try
                        {
                            if (webView != null && webView.CoreWebView2 != null)
                            {
                                webView.CoreWebView2.DOMContentLoaded -= CoreWebView2_DOMContentLoaded;
                            }
                        }
                        catch { }

                        // Dropping the subscribers and the callback releases the objects they hold
                        // on to.
                        CoreInitialized = null;
                        _webMessageReceivedAction = null;
                    }

                    // Dispose WebView2 first, before window logic
                    ComSafeExecutor.Execute(
                        () => webView.Dispose(),
                        () => { },
                        "WebView.Dispose",
                        _mode,
                        CpModule.CpWebviewControl,
                        retries: 1,
                        delayMs: 200);

                    // Safe to disable window logic now
                    IsEnabled = false;
                    // The window and the disposed control are both disabled so no further input
                    // reaches them.
                    webView.IsEnabled = false;

                    // Close is called for a window that still has its native handle, shown or
                    // hidden; one already closed, or never shown, has none.
                    if (new System.Windows.Interop.WindowInteropHelper(this).Handle != IntPtr.Zero)
                    {
                        Close();
                    }

                    LogService.LogDebug($"WebView disposed and closed: {webView.Tag}, File: {Path.GetFileName(_fileName)}");

                    var endTime = DateTime.Now;
                    LogService.LogDebug($"Dispose time: {(endTime - startTime).TotalMilliseconds}, WebView: {webView.Tag}, File: {Path.GetFileName(_fileName)}");
                }
            }
            catch (Exception ex)
            {
                // Handle any exceptions gracefully to avoid crashes.
                LogService.LogError("Error during WebView disposal", ex, nameof(Dispose), _mode, CpModule.CpWebviewControl);
            }
            finally
            {
                // Set in finally, so even a disposal that threw is never run a second time.
                _isDisposed = true;
            }
        }


        #endregion

        /// <summary>
        /// Fixed 1000 by 600 size, independent of the rules set by SetWidthAndHeight.
        /// </summary>
        internal void SetDefaultWidthAndHeight()
        {
            Width = 1000;
            Height = 600;
        }

        /// <summary>
        /// Navigates only when there is no source yet or the configured host differs, and then
        /// posts message once navigation completes; if the host already matches, message is neither
        /// stored nor sent.
        /// </summary>
        internal void InitSource(string message = null)
        {
            LogService.LogDebug("InitSource");

            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
            var uri = new Uri(configService.GetUrlConfig().WebView);
            LogService.LogDebug($"Webview uri: {uri}");
            if (webView.Source == null || uri.Host != webView.Source.Host)
            {
                LogService.LogDebug($"Updating Uri: {uri}");
                _message = message;
                // The handler removes itself on first completion, so each navigation started here
                // posts exactly one message.
                webView.NavigationCompleted += WebView_NavigationCompleted;
                webView.Source = uri;
            }

            
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            webView.NavigationCompleted -= WebView_NavigationCompleted;
            LogService.LogDebug($"NavigationCompleted: {webView.Tag}, Success: {e.IsSuccess}, WebErrorStatus: {e.WebErrorStatus}, NavigationId: {e.NavigationId}");

            // A failed navigation is logged, but the pending message is still posted.
            if (!e.IsSuccess)
            {
                LogService.LogError($"Navigation failed for {webView.Tag}", null, nameof(WebView_NavigationCompleted), _mode, CpModule.CpWebviewControl, new
                {
                    WebErrorStatus = e.WebErrorStatus.ToString(),
                    NavigationId = e.NavigationId,
                    Source = webView.Source?.ToString()
                });
            }

            // A null message, the InitSource default, is passed to PostMessage as it is, and the
            // field is cleared afterwards.
            PostMessage(_message);
            _message = null;
        }

        /// <summary>
        /// Compares hosts only. Example: a configured URL and current source with the same host but
        /// different paths give false, and no current source gives true.
        /// </summary>
        internal bool IsSourceChanged()
        {
            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
            var uri = new Uri(configService.GetUrlConfig().WebView);
            if (webView.Source == null)
                return true;
        
            return uri.Host != webView.Source.Host;
        }

        /// <summary>
        /// Swaps the browser for the offline About view without touching navigation; ResetVisibles
        /// swaps them back.
        /// </summary>
        internal void ShowAboutOffline()
        {
            webView.Visibility = Visibility.Collapsed;
            aboutView.Visibility = Visibility.Visible;
        }

        internal void ResetVisibles()
        {
            webView.Visibility = Visibility.Visible;
            aboutView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves the layout settings for later repositioning, shows the window modelessly,
        /// positions it once and, outside edit mode, registers it with HookManager.
        /// </summary>
        internal void ShowOwnerCenter(SizeF? size, bool isDialog, bool isInEditMode, bool isCenterScreen = false, bool isTimer = false, bool isSlideShowWindowOnBoarding = false)
        {
            _size = size;
            _isInEditMode = isInEditMode;

            _isCenterScreen = isCenterScreen;

            _isTimer = isTimer;

            _isSlideShowOnBoarding = isSlideShowWindowOnBoarding;

            // A true isDialog is logged with a stack trace; the Show call below is modeless either
            // way.
            if (isDialog)
            {
                // This should NEVER be true now - catch any leftover callers
                LogService.LogError("WebView ShowOwnerCenter called with isDialog=true - this should NEVER happen! Forcing to non-modal window to prevent freeze. " +
                    $"WebView: {webView?.Tag}, FileName: {Path.GetFileName(_fileName)}", null, nameof(ShowOwnerCenter), _mode, CpModule.CpWebviewControl, new
                    {
                        Tag = webView?.Tag?.ToString(),
                        IsInEditMode = isInEditMode,
                        IsCenterScreen = isCenterScreen,
                        IsTimer = isTimer,
                        StackTrace = Environment.StackTrace
                    });
                // Force to non-modal to prevent freeze
                isDialog = false;
            }

            Show();

            // With no signed-in user the size handler is detached, so later resizes no longer
            // reposition the window.
            if (SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo.User == null)
            {
                SizeChanged -= WebView_SizeChanged; // prevent if you are free version and have changed the display resolution while moving around translate window to change monitors
            }

            // Outside edit mode the size handler is detached too, so only edit mode keeps
            // repositioning on resize.
            if (!isInEditMode)
            {
                SizeChanged -= WebView_SizeChanged; // prevent if you open and close a non modal window while in edit mode
            }

            // One explicit positioning after Show, using the values just stored.
            WindowExtension.SetWindowSizeAndPosition(this, _centerHwnd, _size, _isInEditMode, _isCenterScreen, isTimer, isSlideShowWindowOnBoarding);

            if (!isInEditMode)
            {
                HookManager.Instance.AddHook(this, _isCenterScreen);
            }
        }

        /// <summary>
        /// File.Create makes or truncates the file before capture, so if the capture is skipped or
        /// fails an empty file remains; the JPEG goes into the stream, which is closed after the
        /// await.
        /// </summary>
        internal async Task SaveImage(string filePath)
        {
            using (var stm = File.Create(filePath))
            {
                await ComSafeExecutor.ExecuteAsync(
                    () => webView.CoreWebView2.CapturePreviewAsync(
                        Microsoft.Web.WebView2.Core.CoreWebView2CapturePreviewImageFormat.Jpeg,
                        stm),
                    () => { }, // Empty callback if it fails
                    "CoreWebView2.CapturePreviewAsync",
                    _mode,
                    CpModule.CpWebviewControl,
                    retries: 1,
                    delayMs: 200,
                    shouldExecute: () => webView != null && webView.CoreWebView2 != null);
            }
        }

        /// <summary>
        /// Borderless, non-resizable, maximized window; Topmost is turned off here and back on by
        /// WebViewToDefaultSize.
        /// </summary>
        internal void MaximizeToFullScreen()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;

            // Set window state to maximized to occupy the entire screen
            WindowState = WindowState.Maximized;
            Topmost = false;
        }

        /// <summary>
        /// Restores a normal bordered, resizable window that stays on top.
        /// </summary>
        internal void WebViewToDefaultSize()
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;

            WindowState = WindowState.Normal;
            Topmost = true;
        }

        internal void LoadStaticPage()
        {
            LogService.LogDebug("LoadStaticPage");
            // Offline page inside the install folder.
            string staticPagePath = System.IO.Path.Combine(Utility.GetInstallFolder(), @"wvbrowser_ui\internet-not-available.html");
           
            // Uri equality: when this page is already the source, navigation is skipped.
            if(webView.Source == new Uri(staticPagePath))
            {
                return;
            }

            ComSafeExecutor.Execute(
                () => webView.CoreWebView2.Navigate(staticPagePath),
                () => { }, // Empty callback if it fails
                "CoreWebView2.Navigate",
                _mode,
                CpModule.CpWebviewControl,
                retries: 1,
                delayMs: 200,
                shouldExecute: () => webView != null && webView.CoreWebView2 != null);
        }

        /// <summary>
        /// Navigates to the configured base URL with /loading appended as text.
        /// </summary>
        internal void ReloadPresenter()
        {

            LogService.LogDebug("ReloadPresenter");

            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();

            ComSafeExecutor.Execute(
                () => webView.CoreWebView2.Navigate(configService.GetUrlConfig().WebView + "/loading"),
                () => { }, // Empty callback if it fails
                "CoreWebView2.Navigate",
                _mode,
                CpModule.CpWebviewControl,
                retries: 1,
                delayMs: 200,
                shouldExecute: () => webView != null && webView.CoreWebView2 != null);
        }

        /// <summary>
        /// The name is used only in this class's log lines, so changing it alters no behaviour
        /// here.
        /// </summary>
        internal void UpdatePptName(string pptName)
        {
            _fileName = pptName;
        }
    }
}
