/*
 * Connects a PowerPoint slide show with a web view during a class session. It posts start, end and
 * reconnect RootPayload messages carrying JSON data, and reacts to messenger notices for session
 * updates and lost SignalR connections. RegisterServices must run before any of this, because it
 * supplies the window, web view and slide manager that the handlers and posting methods use.
 * Session state is kept in two flags, this instance's IsSessionStarted and
 * ActivityManager.Instance.IsSessionStarted; the session handler sets them and EndSlideShow clears
 * them together.
 */
using System;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Controls.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using System.Windows;
using Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.Services
{
    public class SlideShowBackendService : ISlideShowBackendService
    {
        #region Properties & Fields - Non-Public

        /// <summary>
        /// These four fields stay null until RegisterServices runs, and it can be called again to
        /// point the service at a new window and new services.
        /// </summary>
        private SlideManagerService _slideManagerService;
        private IShowWebViewService _webViewService;
        private SlideShowWindow _window;
        private string _pptName;
        private readonly IConfigService _configService;
        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// Together with _enabled, holds the values stored by the public StartSlideShow for the
        /// private overload to send.
        /// </summary>
        private int _slideCount;
        private bool _enabled;
        /// <summary>
        /// This instance's own flag, separate from ActivityManager.Instance.IsSessionStarted; it
        /// gates the one-time view update and decides whether EndSlideShow resets state and posts
        /// EndSession.
        /// </summary>
        public bool IsSessionStarted { get; set; }
        #endregion

        public SlideShowBackendService(
            IConfigService configService,
            IMessageBoxService messageBoxService
            )
        {
            LogService.LogDebug("Ctor: SlideShowBackendService()");
            _configService = configService;
            _messageBoxService = messageBoxService;
        }

        public void RegisterServices(SlideShowWindow window, IShowWebViewService showWebviewService, SlideManagerService managerService, string pptName)
        {
            LogService.LogDebug("RegisterServices");
            _slideManagerService = managerService;
            _webViewService = showWebviewService;
            _window = window;
            _pptName = pptName;

            // Unregistering first keeps repeated RegisterServices calls from adding duplicate
            // subscriptions, so each message reaches each handler once.
            Messenger.Default.Unregister<ClassSessionUpdatedMessage>(this, OnClassSessionUpdatedMessageReceived);
            Messenger.Default.Unregister<SignalRNotConnectedMessage>(this, OnSignalrNotConnectedMessageReceived);
            Messenger.Default.Register<ClassSessionUpdatedMessage>(this, OnClassSessionUpdatedMessageReceived);
            Messenger.Default.Register<SignalRNotConnectedMessage>(this, OnSignalrNotConnectedMessageReceived);
        }

        private void OnSignalrNotConnectedMessageReceived(SignalRNotConnectedMessage obj)
        {
            // Marshals the work to the UI thread, running it at once if already there, because the
            // alert is a UI dialog.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(
                new Action(
                    () =>
                        {
                            LogService.LogInfo("[E] SignalR not connected alert dialog pop up", appInsights: true);
                            // Reads the window handle to pass with the alert; the fallback gives
                            // IntPtr.Zero, and additionalCheck tests that _window is set.
                            var hWnd = ComSafeExecutor.Execute(
                                action: () => new IntPtr(_window.HWND),
                                fallback: () => IntPtr.Zero,
                                operationName: "Get SlideShowWindow.HWND (SignalR)",
                                pptMode: Calvodor2.Logging.Model.PptMode.SlideShow,
                                cpModule: Calvodor2.Logging.Model.CpModule.CPPowerPoint,
                                maxRetries: 1,
                                delayMilliseconds: 200,
                                additionalCheck: () => _window != null
                            );
                            _messageBoxService.ShowAlert(TranslationHelper.Translate("lang_alerts_text.problem_connecting_cp_in_slideshow"), AlertDialogIcon.Error, hWnd, true);
                            LogService.LogInfo("[S] Alert dialog closed", appInsights: true);
                            // Sent only after ShowAlert returns; IsSignalRNotConnected marks this
                            // close as a connection failure rather than a kick-out.
                            MessengerHelper.BroadcastMessage(new CloseSlideShowViewMessage() { IsKickedOut = false, IsSignalRNotConnected = true });
                        }));
        }

        /// <summary>
        /// Acts only on an update that arrives while ActivityManager reports no session: it marks
        /// the session started, runs UpdateView once per local session, and syncs the slide
        /// manager. Later updates do nothing until EndSlideShow clears the flags. Example: on the
        /// first message both flags are false, so the view updates, the local flag is set and Sync
        /// runs; on the second message the global flag is true and nothing happens.
        /// </summary>
        private void OnClassSessionUpdatedMessageReceived(ClassSessionUpdatedMessage obj)
        {
            LogService.LogDebug("OnClassSessionUpdatedMessageReceived");
            try
            {
                if (!ActivityManager.Instance.IsSessionStarted)
                {
                    // The global flag is set before UpdateView and Sync, so if either throws, the
                    // catch logs it, the flag stays true, and later updates are skipped.
                    ActivityManager.Instance.IsSessionStarted = true;
                    LogService.LogDebug($"IsSessionStarted: {IsSessionStarted}");
                    if (!IsSessionStarted)
                    {
                        var dtCurrentView = DateTime.Now;
                        _slideManagerService.UpdateView();
                        var dtAfterUpdatedViewDate = DateTime.Now;
                        LogService.LogWarning($"After view updated: {(dtAfterUpdatedViewDate - dtCurrentView).TotalMilliseconds}");
                        IsSessionStarted = true;
                    }

                    // Sync runs on every update that gets this far, even when the local flag was
                    // already true and UpdateView was skipped.
                    _slideManagerService.Sync();
                }
            }
            catch (Exception e)
            {
                LogService.LogError(e.Message, e);
            }
        }

        /// <summary>
        /// Sends the stored _slideCount and _enabled as the StartSlideShow payload; Data is the
        /// JSON string of an anonymous object holding slideCount and showAudienceSlideViewer.
        /// </summary>
        private void StartSlideShow()
        {
            var presentation = new { slideCount = _slideCount, showAudienceSlideViewer = _enabled };
            var payLoadString = ActivityManager.Instance.ToJson(presentation);
            _webViewService.PostWebMessage(
                new RootPayload
                {
                    Type = CalvoDor2.Core.Model.PayloadStatus.StartSlideShow,
                    Data = payLoadString
                }
            );
        }

        /// <summary>
        /// Always stores the count and flag; the StartSlideShow payload is posted only when
        /// immedately is true, and otherwise the stored values wait for the private overload.
        /// </summary>
        public void StartSlideShow(int slideCount, bool enabled, bool immedately = false)
        {
            _slideCount = slideCount;
            _enabled = enabled;

            if (immedately) { StartSlideShow(); }
        }

        /// <summary>
        /// Unsubscribes when unRegister is true, then resets state only if this instance's session
        /// flag is set: both flags go false, and EndSession with null Data is posted unless
        /// postMessage is false. When the local flag is already false, the global ActivityManager
        /// flag is left as it is and nothing is posted.
        /// </summary>
        public void EndSlideShow(bool postMessage = true, bool unRegister = true)
        {
            LogService.LogDebug("EndSlideShow");
            LogService.LogDebug($"IsSessionStarted: {IsSessionStarted}");
            if (unRegister)
            {
                Messenger.Default.Unregister<ClassSessionUpdatedMessage>(this, OnClassSessionUpdatedMessageReceived);
                Messenger.Default.Unregister<SignalRNotConnectedMessage>(this, OnSignalrNotConnectedMessageReceived);
            }

            if (IsSessionStarted)
            {
                IsSessionStarted = false;
                ActivityManager.Instance.IsSessionStarted = IsSessionStarted;
                LogService.LogDebug($"Setting SessionStarted to: {IsSessionStarted}");
                if (postMessage)
                {
                    var rootPayload = new RootPayload { Type = CalvoDor2.Core.Model.PayloadStatus.EndSession, Data = null };
                    _webViewService.PostWebMessage(rootPayload);
                }
            }
            LogService.LogDebug($"IsSessionStarted: {IsSessionStarted}");
        }

        /// <summary>
        /// Posts SignalReconnected with the same payload shape as StartSlideShow, built from its
        /// arguments; the stored _slideCount and _enabled are not changed.
        /// </summary>
        public void ReConnectPresenter(int slideCount, bool isShowAudienceSlideViewer)
        {
            var presentation = new
            {
                slideCount = slideCount,
                showAudienceSlideViewer = isShowAudienceSlideViewer
            };
            var payLoadString = ActivityManager.Instance.ToJson(presentation);
            _webViewService.PostWebMessage(
                new RootPayload
                {
                    Type = CalvoDor2.Core.Model.PayloadStatus.SignalReconnected,
                    Data = payLoadString
                }
            );
        }
    }
}
