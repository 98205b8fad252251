/*
 * Hosts one WebView2 page window per instance and keeps all work on that window on the thread that
 * created it. Initialize builds the window, hooks its state, closing and core-ready events,
 * registers it with WebViewManager under the presentation name, and then waits until the browser
 * core is ready. PostWebMessage chooses how to queue each payload on the captured dispatcher.
 * DispatchWebviewMessage then sizes and shows the window for the payload type, masks sign-in
 * passwords for the log and forwards the text to the page. A close by the user only hides the
 * window, while CloseWebView and Dispose really close it and remove it from the manager.
 */
using CalvoDor2.Controls.Events;
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.View;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Calvodor2.Logging.Model;
using WebView2Browser;
using Calvodor2.Logging;
using System.Windows.Threading;

namespace CalvoDor2.Controls.Services
{
    /// <summary>
    /// Each instance owns at most one page window and one embedded browser window. Messages are
    /// dropped until Initialize has run on a thread that has a dispatcher.
    /// </summary>
    public class ShowWebViewService : IShowWebViewService, IDisposable
    {
        #region Private fields
        /// <summary>
        /// The page window. It is null before Initialize and after CloseWebView; most members check
        /// for null, but the sizing, state and restore paths assume Initialize has run.
        /// </summary>
        private WebView _webView;
        /// <summary>
        /// Dispatcher of the thread that called Initialize. WPF windows may only be used on their
        /// creating thread, so public members send their work through it.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Window created by OpenEmbeddedBrowser; its Closed handler sets this back to null.
        /// </summary>
        private BrowserWindow _browserWindow;
        /// <summary>
        /// Guards the creation check in Initialize so that two concurrent calls cannot both create
        /// a window.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Size passed to every show and reposition call; each Initialize overload replaces it.
        /// </summary>
        private SizeF _size;
        /// <summary>
        /// Drives the special cases "timer", "TutorialWebViewInstance" and
        /// "SlideShowWebviewInstance" in the state and closing handlers.
        /// </summary>
        private string _nameOfView;
        /// <summary>
        /// Key under which WebViewManager stores this window, and the scope for broadcast messages;
        /// only UpdatePptName changes it.
        /// </summary>
        private string _pptName;
        /// <summary>
        /// Completed by webView_CoreInitialized. The async Initialize awaits it, so that call
        /// returns only once the browser core is ready.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        #endregion Private fields

        #region Public methods

        /// <summary>
        /// Handed to the window by RegisterEvent; see there for when subscribers are picked up.
        /// </summary>
        public event Action<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event Action WebViewCoreInitialized;
        /// <summary>
        /// Raised with IsVisible true on the paths that hide or minimize the page window or close
        /// the embedded browser. Raised with false on the paths that show or restore the page
        /// window or open the embedded browser.
        /// </summary>
        public event Action<WebviewVisibilityChanged> WebViewVisibilityChanged;

        public string WebViewName { get; set; }

        /// <summary>
        /// Does the full setup. A second call on the same instance returns early without awaiting,
        /// so only the first caller waits for the core to be ready.
        /// </summary>
        public async Task Initialize(IntPtr owner, SizeF size, PptMode mode, string pptName, string name)
        {
            LogService.LogDebug($"Initializing webview: {name}");
            // Captured on every call, including one that returns early below, so the thread of the
            // latest caller becomes the target for marshalled work.
            _dispatcher = Dispatcher.CurrentDispatcher;

            lock (_lock)
            {
                if (_webView != null)
                {
                    return;
                }
                _webView = new WebView(name, owner, mode, pptName);

                WindowInteropHelper helper = new WindowInteropHelper(_webView);
                // Setting the native owner keeps the window above the owning window, and makes it
                // minimize and close along with that window.
                helper.Owner = owner;

                _nameOfView = name;
                WebViewName = name;
                _pptName = pptName;

                // Only the timer view is made topmost and given a Name here.
                if (_nameOfView == "timer")
                {
                    _webView.Topmost = true;
                    _webView.Name = _nameOfView;
                }
                _tcs = new TaskCompletionSource<bool>();
            }

            // Handlers are attached before Show, so a core-ready event raised while the window
            // first loads is not missed.
            _webView.Closing += webView_Closing;
            _webView.StateChanged += webView_StateChanged;
            _webView.CoreInitialized += webView_CoreInitialized;
            // webView_StateChanged and MinimizeWebView switch the taskbar entry off again for
            // minimized views.
            _webView.ShowInTaskbar = true;
            _size = size;

            // Showing and then hiding at once makes WPF create the native window. The page can
            // start loading while nothing stays on screen until a message asks for the window.
            _webView.Show();
            _webView.Hide();
            _webView.SetDefaultWidthAndHeight();
            // Registered under the presentation name. CloseWebView later removes it, using the
            // window's Tag as the key.
            WebViewManager.Instance.AddWebviewInstance(_pptName, _webView);

            // The async flow stops here until webView_CoreInitialized completes the source; if
            // that event never fires, this await never finishes.
            await _tcs.Task;
        }

        /// <summary>
        /// Lighter overload for an existing window. It stores the new size and passes the owner on
        /// to the window, and does nothing more when no window exists.
        /// </summary>
        public void Initialize(IntPtr owner, SizeF size)
        {
            _size = size;
            _webView?.Initialize(owner);
        }

        /// <summary>
        /// Unsubscribes itself, so later core events are ignored until ReloadPresenter attaches it
        /// again. TrySetResult does not throw when the source is already completed, which is the
        /// case after a reload.
        /// </summary>
        private void webView_CoreInitialized(object sender, EventArgs e)
        {
            LogService.LogDebug($"{_webView.Tag} setting TaskCompletionSource to true");
            _webView.CoreInitialized -= webView_CoreInitialized;
            _tcs.TrySetResult(true);

            WebViewCoreInitialized?.Invoke();
        }

        /// <summary>
        /// Runs synchronously on the window's thread, so on return the window is closed, disposed
        /// and removed from WebViewManager. It does nothing before Initialize.
        /// </summary>
        public void CloseWebView()
        {
            _dispatcher?.Invoke(() =>
            {
                if (_webView != null)
                {
                    // Read before Dispose, because the manager entry is removed by this key after
                    // the window is gone.
                    string uniqueKey = _webView.Tag.ToString();

                    // Closing must be detached first. webView_Closing always cancels the close, so
                    // without this Close would only hide the window.
                    try { _webView.Closing -= webView_Closing; } catch { }
                    try { _webView.StateChanged -= webView_StateChanged; } catch { }
                    try { _webView.CoreInitialized -= webView_CoreInitialized; } catch { }

                    _webView.Close();
                    _webView.Dispose();
                    _webView = null;

                    WebViewManager.Instance.RemoveWebviewInstance(_pptName, uniqueKey);
                }
            });
        }

        /// <summary>
        /// Dispose some resources and clear events.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation for IDisposable
        /// </summary>
        /// <param name="disposing">If disposing equals true, dispose all managed 
        /// and unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (_webView != null)
                    {
                        _webView.Closing -= webView_Closing;
                        _webView.StateChanged -= webView_StateChanged;
                        _webView.CoreInitialized -= webView_CoreInitialized;
                    }

                    // Clearing the public events drops all outside subscribers, so none of them is
                    // called during or after the close.
                    WebMessageReceived = null;
                    WebViewCoreInitialized = null;
                    WebViewVisibilityChanged = null;

                    // Runs while _webView is still set. The finally block clears the fields only
                    // after this synchronous dispatcher call has finished. If Initialize never
                    // ran, _dispatcher is null and the close is skipped.
                    CloseWebView();

                    LogService.LogDebug("ShowWebViewService disposed successfully.");
                }
                catch (Exception ex)
                {
                    LogService.LogError("Error during ShowWebViewService disposal", ex);
                }
                finally
                {
                    // Cleared even when closing threw, so later calls that check _dispatcher or
                    // _webView do nothing.
                    _webView = null;
                    _dispatcher = null;
                    _lock = null;
                }
            }
        }

        /// <summary>
        /// Queued rather than run inline, so the caller does not wait; the window is hidden only
        /// once the dispatcher reaches this work.
        /// </summary>
        public void HideWebView()
        {
            _dispatcher?.BeginInvoke(new Action(() =>
            {
                if (_webView != null)
                {
                    _webView.Hide();
                    WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = true });
                }
            }));
        }

        /// <summary>
        /// Sends the text to the page first, and only then, when asked, shows, positions and raises
        /// the window. It must run on the window's thread, as it does when called from
        /// DispatchWebviewMessage.
        /// </summary>
        private void PostWebviewMessage(string message, bool showWebViewWindow, WebViewOpenMode mode,
            NetworkStatus status, bool isInEditMode, bool isCenterScreen, bool isTimer = false, bool addToDebugLog = true,
            string customLogMessage = "", bool slideShowOnboarding = false)
        {
            if (_webView == null)
            {
                return;
            }

            // The post happens even when the window stays hidden, so a page can receive state
            // updates without becoming visible.
            _webView.PostMessage(message, addToDebugLog, customLogMessage);

            if (showWebViewWindow)
            {
                _webView.ShowInTaskbar = true;
                _webView.ShowOwnerCenter(_size, false, isInEditMode, isCenterScreen, isTimer, slideShowOnboarding);

                // Forces the inner browser control to lay itself out again for the new window
                // size.
                _webView.webView.InvalidateArrange();

                // Restore runs inline here: this code is already on the dispatcher thread, where
                // Dispatcher.Invoke runs the action directly.
                if (_webView.WindowState == WindowState.Minimized)
                {
                    Restore();
                }

                // Onboarding keeps the window above all others. Every other show turns topmost off
                // and reports the window as shown.
                if (!slideShowOnboarding)
                {
                    _webView.Topmost = false;
                    WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = false });
                }
                else
                {
                    _webView.Topmost = true;
                }

                // A local static page is loaded into the window just shown when two things hold:
                // WebViewManager reports that the page script for this presentation has not
                // loaded, and no internet connection is available.
                if (!WebViewManager.Instance.GetWebviewInstanceJsLoadedOrNot(_pptName) && !Utility.IsInternetConnectionAvailable())
                {
                    _webView.LoadStaticPage();
                    return;
                }
            }
        }

        /// <summary>
        /// Handles every WindowState change, including changes made in code here, so
        /// MinimizeWebView and the maximize reset below also run through it. The order is minimize
        /// handling, normal-state handling, the visibility event during a session, then the
        /// maximize reset.
        /// </summary>
        private void webView_StateChanged(object sender, EventArgs e)
        {
            if (_webView.WindowState == WindowState.Minimized)
            {
                // The timer only leaves the taskbar and tells its page it was minimized. It
                // returns before any visibility event is raised.
                if (_nameOfView == "timer")
                {
                    _webView.ShowInTaskbar = false;
                    RootPayload payload = new RootPayload()
                    {
                        Type = PayloadStatus.WebviewMinimize,
                        Data = null
                    };
                    PostWebMessage(payload, false);
                    return;
                }
                else
                {
                    // Other views keep their taskbar entry outside a session. During a session
                    // they are hidden, and when no activity is running they are also closed;
                    // webView_Closing turns that close into a hide plus an AddInClose message.
                    if (!ActivityManager.Instance.IsSessionStarted)
                    {
                        _webView.ShowInTaskbar = true;
                    }
                    else
                    {
                        _webView.ShowInTaskbar = false;
                        _webView.Hide();
                        if (!ActivityManager.Instance.IsActivityInProgress)
                        {
                            _webView.Close();
                            return;
                        }
                    }
                }
            }

            if (_webView.WindowState == WindowState.Normal)
            {
                if (_nameOfView == "timer")
                {
                    _webView.Topmost = true;
                }

                _webView.ShowInTaskbar = true;

                // Each time the tutorial window returns to normal, it is repositioned against its
                // parent with the stored size.
                if (_nameOfView == "TutorialWebViewInstance")
                {
                    _webView.SetWindowSizeAndPosition(
                        _webView.GetWebViewParent(),
                        _size,
                        false, false, false, false);
                }

                BringInFrontIfNotInForeground();
            }

            // Visibility is reported here only during a session. A minimized non-timer window that
            // was closed above has already returned.
            if (ActivityManager.Instance.IsSessionStarted)
            {
                if (_webView.WindowState == WindowState.Minimized)
                {
                    WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = true });
                }
                else
                {
                    if (_webView.WindowState == WindowState.Normal)
                    {
                        WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = false });
                    }
                }
            }

            // Maximizing is undone for every view except the timer and the tutorial. Setting
            // Normal raises StateChanged again, and that call runs the normal-state branch above.
            if (_webView.WindowState == WindowState.Maximized)
            {
                if (_nameOfView != "timer" &&
                    _nameOfView != "TutorialWebViewInstance")
                {
                    _webView.WindowState = WindowState.Normal;
                }
            }
        }

        /// <summary>
        /// Uses the native handle of the page window, so it must run on that window's thread.
        /// </summary>
        private void BringInFrontIfNotInForeground()
        {
            LogService.LogDebug("BringInFrontIfNotInForeground");
            User32.SetForegroundWindow(new WindowInteropHelper(_webView).Handle);
        }

        /// <summary>
        /// The close is always cancelled, so a close by the user never destroys the window. The
        /// page gets an AddInClose message without the window being shown. Non-slideshow windows
        /// are hidden, and a slideshow window is hidden only when its source has changed. Only
        /// CloseWebView, which detaches this handler first, really closes the window.
        /// </summary>
        private void webView_Closing(object sender, CancelEventArgs e)
        {
            if (_nameOfView != "SlideShowWebviewInstance")
            {
                HideWebView();
            }
            RootPayload payload = new RootPayload()
            {
                Type = PayloadStatus.AddInClose,
                Data = null
            };
            PostWebMessage(payload, false);
            if (_webView.IsSourceChanged())
            {
                HideWebView();
            }
            _webView.ResetVisibles();
            e.Cancel = true;
        }

        /// <summary>
        /// Entry point for messages from any thread. The payload is cast to RootPayload without a
        /// check whenever its ToString is not empty, so it must be one. Shape creation and
        /// multi-slide control updates wait for completion. Tutorial prompts and sign-in are queued
        /// at Send priority, and all other types at normal priority.
        /// </summary>
        public void PostWebMessage(object payload, bool showWebViewWindow = true, WebViewOpenMode mode = WebViewOpenMode.Window, NetworkStatus status = NetworkStatus.Online,
            bool isInEditMode = false, bool isSlideShowOnBoarding = false)
        {
            if (payload == null)
            {
                return;
            }

            // If Initialize has not yet captured a dispatcher, the calling thread waits 100 ms
            // once and checks again. The message is dropped if the dispatcher is still null.
            if (_dispatcher == null)
            {
                LogService.LogDebug("_dispatcher is null so not postingweb message. Look like this instance is not initialized properly");
                Thread.Sleep(100);
                if (_dispatcher == null)
                {
                    LogService.LogWarning("WebView dispatcher still null after recovery attempt - skipping message");
                    return;
                }
                LogService.LogDebug("WebView dispatcher recovered successfully");
            }

            if (!string.IsNullOrEmpty(payload.ToString()))
            {
                RootPayload rootPayload = (RootPayload)payload;

                // For RestoreWebView, a restore of a minimized timer is queued before the message
                // itself. Both are queued at normal priority, so the restore runs first; the
                // message then falls through to the default branch below.
                if (rootPayload.Type == PayloadStatus.RestoreWebView)
                {
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_nameOfView == "timer"
                            && _webView?.WindowState == WindowState.Minimized)
                        {
                            RestoreWithOutDispatcher();
                        }
                    }));
                }

                if (rootPayload.Type == PayloadStatus.CreateAndAddShape)
                {
                    // Invoke blocks the caller until the message has been handed to the page.
                    _dispatcher.Invoke(new Action(() =>
                    {
                        DispatchWebviewMessage(payload, showWebViewWindow, mode, status, isInEditMode);
                    }));
                }
                else if (rootPayload.Type == PayloadStatus.PromptForTutorial)
                {
                    // Send is the highest dispatcher priority, so this work runs before anything
                    // queued at a lower priority.
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        DispatchWebviewMessage(payload, showWebViewWindow, mode, status, isInEditMode);
                    }), System.Windows.Threading.DispatcherPriority.Send);
                }
                else if (rootPayload.Type == PayloadStatus.OpenSignIn)
                {
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        DispatchWebviewMessage(payload, showWebViewWindow, mode, status, isInEditMode);
                    }), System.Windows.Threading.DispatcherPriority.Send);
                }
                else if (rootPayload.Type == PayloadStatus.DisplayMultiSlideControlsUpdated)
                {
                    _dispatcher.Invoke(new Action(() =>
                    {
                        DispatchWebviewMessage(payload, showWebViewWindow, mode, status, isInEditMode);
                    }));
                }
                else
                {
                    // Only this branch and the one below pass the onboarding flag on; the other
                    // branches use its default of false.
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        DispatchWebviewMessage(payload, showWebViewWindow, mode, status, isInEditMode, isSlideShowOnBoarding);
                    }));
                }
            }
            else
            {
                // A payload whose string form is empty still goes to DispatchWebviewMessage, which
                // skips its sizing and flag blocks for it.
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    DispatchWebviewMessage(payload, showWebViewWindow, mode, status, isInEditMode, isSlideShowOnBoarding);
                }));
            }
        }

        public void PostWebMessage(object payload, bool showWebViewWindow, bool shouldReload, NetworkStatus networkStatus = NetworkStatus.Online)
        {
            PostWebMessage(payload, showWebViewWindow, status: networkStatus);
        }

        public void PostWebMessage(object postData)
        {
            PostWebMessage(postData, true);
        }

        public void PostWebMessage(object payload, bool? isHideWebView = null, bool? isInternalUrl = null)
        {
            PostWebMessage(payload, !(isHideWebView ?? false));
        }

        public void PostWebMessage(object payload, WebViewOpenMode openMode, NetworkStatus ignoreCondition, bool isAddPrefix,
            bool isShowSimpleErrorMessage, bool focusWhenWebviewReady)
        {
            PostWebMessage(payload, true, openMode, ignoreCondition, isSlideShowOnBoarding: true);
        }

        /// <summary>
        /// Runs synchronously with showWebViewWindow false, so the text reaches the page without
        /// resizing, showing or raising the window. Nothing happens before Initialize.
        /// </summary>
        public void PostWebMessageImmediately(object payload)
        {
            _dispatcher?.Invoke(new Action(() =>
            {
                DispatchWebviewMessage(payload,
                    // Don't modify showWebViewWindow
                    false,
                    mode: WebViewOpenMode.Window,
                    status: NetworkStatus.Online,
                    isInEditMode: false
                );
            }));
        }

        /// <summary>
        /// Runs on the dispatcher thread. When showing, it loads the page source and sizes the
        /// window. It then works out the extra flags and, for sign-in, builds a log copy with the
        /// password masked. Finally it passes everything to PostWebviewMessage.
        /// </summary>
        private void DispatchWebviewMessage(object payload, bool showWebViewWindow,
            WebViewOpenMode mode, NetworkStatus status, bool isInEditMode, bool isSlideShowOnBoarding = false)
        {
            // After CloseWebView the dispatcher is kept but the window is gone, so there is
            // nothing to load, size or post to.
            if (_webView == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(payload.ToString()) && showWebViewWindow)
            {
                RootPayload rootPayload = (RootPayload)payload;

                if (rootPayload.Type == PayloadStatus.OpenPage || rootPayload.Type == PayloadStatus.RenderPpt)
                {
                    // OpenPage and RenderPpt carry the page to load. Their string form goes to
                    // InitSource only when online; otherwise the current source is kept.
                    if (status == NetworkStatus.Online)
                    {
                        _webView.InitSource(payload.ToString());
                    }
                }

                // Called on the dispatcher thread, so the Invoke inside runs inline. The
                // onboarding flag is not passed, so from here OpenGoSolo is always sized 800 by
                // 580.
                SetWebViewSizeAndMode(rootPayload.Type, status);
            }

            bool isCenterScreen = false;
            bool isTimer = false;

            if (!string.IsNullOrEmpty(payload.ToString()) && showWebViewWindow)
            {
                RootPayload rootPayload = (RootPayload)payload;
                if (!isSlideShowOnBoarding)
                {
                    // True for the listed opening types outside onboarding; PostWebviewMessage
                    // receives it as isCenterScreen.
                    isCenterScreen = rootPayload.Type == PayloadStatus.OpenPage ||
                                     rootPayload.Type == PayloadStatus.RenderPpt ||
                                     rootPayload.Type == PayloadStatus.OpenBrowser ||
                                     rootPayload.Type == PayloadStatus.OpenFeedback ||
                                     rootPayload.Type == PayloadStatus.OpenQuiz ||
                                     rootPayload.Type == PayloadStatus.OpenTimerConfiguration ||
                                     rootPayload.Type == PayloadStatus.OpenGiphy ||
                                     rootPayload.Type == PayloadStatus.OpenTimerSettings ||
                                     rootPayload.Type == PayloadStatus.OpenFlashcards ||
                                     rootPayload.Type == PayloadStatus.OpenWhiteBoard ||
                                     rootPayload.Type == PayloadStatus.OpenVotes ||
                                     rootPayload.Type == PayloadStatus.OpenVotesDraw ||
                                     rootPayload.Type == PayloadStatus.OpenUserAccount ||
                                     rootPayload.Type == PayloadStatus.OpenExport ||
                                     rootPayload.Type == PayloadStatus.OpenMoreTools ||
                                     rootPayload.Type == PayloadStatus.OpenGoSolo;
                }

                // RestoreWebView is the only type that sets the timer flag used when showing the
                // window.
                isTimer = rootPayload.Type == PayloadStatus.RestoreWebView;
            }

            RootPayload currentPayload = !string.IsNullOrEmpty(payload.ToString()) ? (RootPayload)payload : null;
            string jsonMessage = string.Empty;
            if (currentPayload?.Type == PayloadStatus.OpenSignIn)
            {
                try
                {
                    // Data is parsed as JSON and passed to FindAndReplace with the key "password"
                    // and ten asterisks. The result, serialized into a copy of the payload,
                    // becomes only the custom log text; the page still receives the original
                    // payload string.
                    string data = JToken.Parse(currentPayload.Data).FindAndReplace("password", "**********")?.ToString();
                    if (!string.IsNullOrEmpty(data))
                    {
                        RootPayload maskedPayload = new RootPayload()
                        {
                            Type = currentPayload.Type,
                            Data = data
                        };
                        jsonMessage = ActivityManager.Instance.ToJson(maskedPayload);
                    }
                }
                catch (Exception ex)
                {
                    LogService.LogDebug("Failed to mask password: " + ex.ToString());
                }
            }

            // AddInStart and SendBrowserState are kept out of the debug log. A payload whose
            // string form is empty is never logged.
            bool addToDebugLog = !string.IsNullOrEmpty(payload.ToString()) ?
                ((RootPayload)payload).Type != PayloadStatus.AddInStart &&
                ((RootPayload)payload).Type != PayloadStatus.SendBrowserState : false;

            PostWebviewMessage(
                payload.ToString(),
                showWebViewWindow,
                mode,
                status,
                isInEditMode,
                isCenterScreen,
                isTimer,
                addToDebugLog,
                jsonMessage,
                isSlideShowOnBoarding
            );
        }

        /// <summary>
        /// Maps a payload type to a fixed width and height, for example OpenFeedback 584 by 340,
        /// OpenPage 920 by 580 and OpenTimerConfiguration 400 by 366. Types not listed leave the
        /// size unchanged. Invoke blocks until the resize is done, and runs inline when already on
        /// the dispatcher thread.
        /// </summary>
        public void SetWebViewSizeAndMode(PayloadStatus type, NetworkStatus status,
            bool isSlideShowOnBoarding = false)
        {
            _dispatcher.Invoke(new Action(() =>
            {
                if (type == PayloadStatus.OpenPage
                    || type == PayloadStatus.OpenFeedback
                    || type == PayloadStatus.OpenQuiz
                    || type == PayloadStatus.OpenSignOut
                    || type == PayloadStatus.OpenTimerSettings
                    || type == PayloadStatus.OpenFlashcards
                    || type == PayloadStatus.OpenGiphy
                    || type == PayloadStatus.OpenWhiteBoard
                    || type == PayloadStatus.OpenVotesDraw
                    || type == PayloadStatus.OpenVotes
                    || type == PayloadStatus.OpenGoSolo
                    || type == PayloadStatus.OpenBrowser
                    || type == PayloadStatus.OpenUserAccount
                    || type == PayloadStatus.OpenExport
                    || type == PayloadStatus.OpenMoreTools
                    || type == PayloadStatus.OpenTimerConfiguration)
                {
                    // Feedback, user account and sign-out share 584 by 340 with the same flags.
                    if (type == PayloadStatus.OpenFeedback)
                    {
                        _webView.SetWidthAndHeight(
                            584,
                            340,
                            false,
                            false,
                            true);
                    }
                    else if (type == PayloadStatus.OpenUserAccount)
                    {
                        _webView.SetWidthAndHeight(
                            584,
                            340,
                            false,
                            false,
                            true);
                    }
                    else if (type == PayloadStatus.OpenSignOut)
                    {
                        _webView.SetWidthAndHeight(
                            584,
                            340,
                            false,
                            false,
                            true);
                    }
                    else if (type == PayloadStatus.OpenGoSolo)
                    {
                        // Onboarding uses the larger 1000 by 640 with seven arguments; otherwise
                        // the two-argument form with 800 by 580 is used.
                        if (isSlideShowOnBoarding)
                        {
                            _webView.SetWidthAndHeight(
                            1000,
                            640,
                            true, false, false, false, false);
                        }
                        else
                        {
                            _webView.SetWidthAndHeight(
                            800,
                            580
                            );
                        }
                    }
                    else if (type == PayloadStatus.OpenMoreTools)
                    {
                        _webView.SetWidthAndHeight(
                            604,
                            472
                        );
                    }
                    else if (type == PayloadStatus.OpenPage || 
                        type == PayloadStatus.OpenExport || 
                        type == PayloadStatus.OpenBrowser || 
                        type == PayloadStatus.OpenVotes ||  
                        type == PayloadStatus.OpenVotesDraw ||
                        type == PayloadStatus.OpenQuiz ||
                        type == PayloadStatus.OpenWhiteBoard)
                    {
                        // Among these seven types, the third argument is true only for OpenExport.
                        bool canMaximize = type == PayloadStatus.OpenExport;
                        _webView.SetWidthAndHeight(
                            920,
                            580,
                            canMaximize, false, true);
                    }
                    else if (type == PayloadStatus.OpenGiphy)
                    {
                        _webView.SetWidthAndHeight(
                            800,
                            442);
                    }
                    else if (type == PayloadStatus.OpenTimerSettings || type == PayloadStatus.OpenFlashcards)
                    {
                        _webView.SetWidthAndHeight(
                             1000,
                             640);
                    }
                    else if (type == PayloadStatus.OpenTimerConfiguration)
                    {
                            _webView.SetWidthAndHeight(400, 366, 
                                false, false, true, false, true);
                    }
                }
                else
                {
                    // Types outside the first list arrive here. RenderPpt gets 800 by 612. The
                    // listed insert and restore types get 1000 by 640, with flags that differ for
                    // VideoTrimmer and RestoreWebView.
                    if (type == PayloadStatus.RenderPpt)
                    {
                        _webView.SetWidthAndHeight(800,
                            612,
                            true,
                            false,
                            true);
                    }
                    else
                    {
                        if (type == PayloadStatus.CreateAndAddLineArrowShape
                         || type == PayloadStatus.CreateAndAddImage
                         || type == PayloadStatus.CreateAppearConnector
                         || type == PayloadStatus.PairWithFollowers
                         || type == PayloadStatus.CreateTable
                         || type == PayloadStatus.InsertVideo
                         || type == PayloadStatus.ShowCorelAppDownloadCard
                         || type == PayloadStatus.VideoTrimmer
                         || type == PayloadStatus.CreateAndAddIcon
                         || type == PayloadStatus.DisplayMultiSlideControls
                         || type == PayloadStatus.RestoreWebView
                         )
                        {
                            if (type == PayloadStatus.VideoTrimmer)
                            {
                                _webView.SetWidthAndHeight(
                                    1000,
                                    640, true, true, false);
                            }
                            else if (type == PayloadStatus.RestoreWebView)
                            {
                                _webView.SetWidthAndHeight(
                                    1000,
                                    640, true, false, false, true, true);
                            }
                            else
                            {
                                _webView.SetWidthAndHeight(
                                    1000,
                                    640, true, false, false);
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Minimizes through WindowState, so webView_StateChanged also handles this change. During
        /// a session that handler may hide or close a non-timer window as well.
        /// </summary>
        public void MinimizeWebView()
        {
            _dispatcher?.BeginInvoke(new Action(() =>
            {
                _webView.ShowInTaskbar = false;
                _webView.WindowState = WindowState.Minimized;
                _webView.Hide();
                if (ActivityManager.Instance.IsSessionStarted)
                {
                    WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = true });
                }
            }));
        }

        /// <summary>
        /// Queued at Background priority, so it runs only after pending work of higher priority,
        /// such as messages queued at normal priority. The window is shown first, set to Normal if
        /// it was minimized, then brought to the foreground. Failures are logged and not rethrown.
        /// </summary>
        public void RestoreWebView()
        {
            _dispatcher?.BeginInvoke(new Action(() =>
            {

                try
                {
                    if (_webView.WindowState == WindowState.Minimized)
                    {
                        _webView.Show();
                        _webView.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        _webView.Show();
                    }

                    BringInFrontIfNotInForeground();
                }
                catch (Exception ex)
                {
                    LogService.LogError($"Failed to restore WebView: {_webView?.Tag}", ex);
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Setting Topmost true and then false moves the window to the top of the z-order without
        /// leaving it pinned above other windows.
        /// </summary>
        private void Restore()
        {
            _dispatcher.Invoke(new Action(() =>
            {
                _webView.ShowInTaskbar = true;

                if (!_webView.IsVisible)
                {
                    _webView.Show();
                }

                _webView.WindowState = WindowState.Normal;
                _webView.Topmost = true;
                _webView.Topmost = false;
                BringInFrontIfNotInForeground();
            }));
        }

        /// <summary>
        /// For callers already on the dispatcher thread. Unlike Restore, it leaves Topmost set, so
        /// the restored timer stays above other windows.
        /// </summary>
        private void RestoreWithOutDispatcher()
        {
            _webView.Show();
            _webView.ShowInTaskbar = true;
            _webView.WindowState = WindowState.Normal;
            _webView.Topmost = true;
            BringInFrontIfNotInForeground();
        }

        /// <summary>
        /// Returns false before Initialize or after a close. The current WebMessageReceived
        /// delegate is handed over; delegates are immutable, so handlers added to the event later
        /// are not passed on until RegisterEvent runs again.
        /// </summary>
        public bool RegisterEvent()
        {
            if (_dispatcher == null || _webView == null)
            {
                return false;
            }
            _dispatcher?.Invoke(new Action(() =>
            {
                _webView?.RegisterEvent(WebMessageReceived);
            }));
            return true;
        }

        /// <summary>
        /// Runs synchronously on the dispatcher. It does nothing before Initialize, and the null
        /// check covers a window that has already been closed.
        /// </summary>
        public void UnRegisterEvent()
        {
            if (_dispatcher == null)
            {
                return;
            }
            _dispatcher.Invoke(new Action(() =>
            {
                _webView?.UnRegisterEvent();
            }));
        }

        /// <summary>
        /// Clearing the native owner means the window no longer stays above, or minimizes with, its
        /// former owner.
        /// </summary>
        private void SetParent()
        {
            WindowInteropHelper helper = new WindowInteropHelper(_webView);
            helper.Owner = IntPtr.Zero;
        }

        public void FocusWebViewWindow()
        {
            _dispatcher?.BeginInvoke(new Action(() =>
            {
                _webView?.Focus();
            }));
        }

        /// <summary>
        /// Does nothing when no window exists; otherwise waits until the window has saved its image
        /// to filePath.
        /// </summary>
        public async Task SaveAsImage(string filePath)
        {
            if (_webView != null)
            {
                await _webView.SaveImage(filePath);
            }
        }

        /// <summary>
        /// Replaces the native owner set by Initialize; ignored when no window exists.
        /// </summary>
        public void SetParent(System.IntPtr handle)
        {
            if (_webView == null)
            {
                return;
            }

            WindowInteropHelper helper = new WindowInteropHelper(_webView);
            helper.Owner = handle;
        }

        /// <summary>
        /// Returns without doing anything before Initialize. Awaiting the DispatcherOperation
        /// completes once the action has run on the dispatcher thread, so the browser window exists
        /// when this returns.
        /// </summary>
        public async Task OpenEmbeddedBrowser(IntPtr handle)
        {
            if (_dispatcher == null)
            {
                return;
            }
            await _dispatcher?.BeginInvoke(new Action(() =>
            {
                IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
                _browserWindow = new BrowserWindow(configService.GetUrlConfig().WebView);
                WindowInteropHelper hlprEmbed = new WindowInteropHelper(_browserWindow);
                // EnsureHandle creates the native window without showing it, so the owner is
                // applied to an existing handle before Show.
                hlprEmbed.EnsureHandle();
                hlprEmbed.Owner = handle;
                _browserWindow.Show();
                // Positioned against the page window's parent with the stored size, which requires
                // Initialize to have created _webView.
                _browserWindow.SetWindowSizeAndPosition(
                    _webView.GetWebViewParent(),
                    _size,
                    false, false, false, false);

                // These handlers read _pptName when they fire, so after UpdatePptName their
                // broadcasts use the new presentation name.
                _browserWindow.OnPreviewImageGenerated += (s, e) =>
                {
                    MessengerHelper.BroadcastMessage(new InsertBrowserPageAsSlideMessage()
                    {
                        Path = e
                    }, _pptName);
                };

                _browserWindow.OnSyncWebviewMessage += (s, e) =>
                {
                    MessengerHelper.BroadcastMessage(new SyncWebviewInstanceMessage()
                    {
                        Data = e,
                        WebViewType = WebviewInstanceType.BrowserWebView
                    }, _pptName);
                };

                // Opening the browser reports the page window as not visible; the Closed handler
                // below reports the opposite.
                WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = false });

                _browserWindow.Closed += (s, e) =>
                {
                    WebViewVisibilityChanged?.Invoke(new WebviewVisibilityChanged() { IsVisible = true });
                    // Clearing the field lets a later OpenEmbeddedBrowser call create a fresh
                    // window.
                    _browserWindow = null;
                };
            }));
        }

        /// <summary>
        /// Calls the window directly, without the dispatcher, so the call must be made from the
        /// window's thread.
        /// </summary>
        public void MaximizeWebView()
        {
            _webView.MaximizeToFullScreen();
        }

        public void WebViewToDefaultSize()
        {
            _webView.WebViewToDefaultSize();
        }

        /// <summary>
        /// Reload Presenter link, because of CoreInitialized event, we need to reload the presenter link and register CoreInitialized event again.
        /// </summary>
        public void ReloadPresenter()
        {
            // Removing before adding keeps exactly one subscription, since removing a handler that
            // is not attached does nothing. The original _tcs stays completed, so a reload only
            // raises WebViewCoreInitialized again.
            _dispatcher?.Invoke(new Action(() =>
            {
                _webView.CoreInitialized -= webView_CoreInitialized;
                _webView.CoreInitialized += webView_CoreInitialized;
                _webView.ReloadPresenter();
            }));
        }

        /// <summary>
        /// The manager entry is moved while _pptName still holds the old key; then the field and
        /// the window take the new name. This needs an initialized window and is not sent through
        /// the dispatcher.
        /// </summary>
        public void UpdatePptName(string fullName)
        {
            WebViewManager.Instance.UpdateWebviewInstanceKey(_pptName, fullName);
            _pptName = fullName;
            _webView.UpdatePptName(_pptName);
        }
        #endregion Public methods
    }
}
