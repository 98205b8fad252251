/*
 * Handles messages from a timer web page. The constructor attaches to the web view wrapper, and
 * each incoming JSON RootPayload is dispatched by Type to resize or hide the web view, forward
 * timer or sync data, or log page output. Dispose detaches again. OnShowTimer is raised with true
 * after timer data arrives from the page, and with false by ShowTimer.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using Calvodor2.Logging;
using Microsoft.Web.WebView2.Core;

namespace Calvodor2.PowerPoint.Services.Activities
{
    public class TimerWebViewService
    {
        private IShowWebViewService _showWebViewService;

        /// <summary>
        /// Passed only with the sync broadcast; the TimerDataMessage goes out without it.
        /// </summary>
        private string _pptName;


        public event EventHandler<bool> OnShowTimer;

        public TimerWebViewService(IShowWebViewService showWebViewService, string pptName)
        {
            _showWebViewService = showWebViewService;
            _pptName = pptName;
            _showWebViewService.WebMessageReceived += WebMessageReceived;
            _showWebViewService.RegisterEvent();
        }
        
        private void WebMessageReceived(CoreWebView2WebMessageReceivedEventArgs e)
        {

            RootPayload request = JsonConvert.DeserializeObject<RootPayload>(e.TryGetWebMessageAsString());

            bool shouldLogRequest = true;
            // Log and JS-error messages are not echoed in full, because their own branches log
            // their Data.
            if (request.Type == PayloadStatus.Logs || request.Type == PayloadStatus.WebviewJsError)
                shouldLogRequest = false;

            if (shouldLogRequest)
                LogService.LogDebug($"Webview: {_showWebViewService.WebViewName} ReceivedWebMessage: {e.TryGetWebMessageAsString()}");

            if (request.Type == PayloadStatus.MaximizeWebview)
            {
                _showWebViewService.MaximizeWebView();
            }

            else if (request.Type == PayloadStatus.DefaultWebviewSize)
            {
                _showWebViewService.WebViewToDefaultSize();
            }

            else if (request.Type == PayloadStatus.HideWebPanel)
            {
                _showWebViewService.HideWebView();
            }
            else if (request.Type == PayloadStatus.TimerDuration)
            {
                // Data is TimerInfo JSON. It is broadcast first, then OnShowTimer is raised with
                // true, and the ?. skips the raise when nothing is subscribed.
                var timerInfo = JsonConvert.DeserializeObject<TimerInfo>(request.Data);
                MessengerHelper.BroadcastMessage(new TimerDataMessage { Info = timerInfo });
                OnShowTimer?.Invoke(this, true);
            }
            else if (request.Type == PayloadStatus.SyncWebviewInstance)
            {
                // Tagged Timer so receivers can tell it apart from the activities web view's sync
                // message.
                MessengerHelper.BroadcastMessage(new SyncWebviewInstanceMessage
                    { Data = request.Data, WebViewType = WebviewInstanceType.Timer }, _pptName);
            }
            else if (request.Type == PayloadStatus.Logs)
            {
                LogService.LogDebug($"{_showWebViewService.WebViewName}: {request.Data}");
            }
            else if (request.Type == PayloadStatus.WebviewJsError)
            {
                LogService.LogInfo(request.Data, true);
            }
        }

        internal void ShowTimer()
        {
            // The event is invoked directly without ?., so at least one OnShowTimer subscriber
            // must exist before calling this; it raises false.
            OnShowTimer.Invoke(this, false);
        }

        public void Dispose()
        {
            // Detaches the handler and calls UnRegisterEvent, reversing the constructor's two
            // steps.
            _showWebViewService.WebMessageReceived -= WebMessageReceived;
            _showWebViewService.UnRegisterEvent();
        }
    }
}
