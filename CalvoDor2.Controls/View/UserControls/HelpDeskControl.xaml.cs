/*
 * Hosts an embedded WebView2 page and turns the JSON messages it posts into messenger broadcasts
 * or a browser launch. The constructor starts browser setup without waiting for it. The message
 * handler is attached only once setup reports completion. InitSource picks which page to load.
 * Dispose detaches both handlers before releasing the browser.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Windows.Controls;
using System.Windows.Interop;

namespace CalvoDor2.Controls.View.UserControls
{
    /// <summary>
    /// Interaction logic for HelpDeskControl.xaml
    /// </summary>
    public partial class HelpDeskControl : UserControl
    {
        /// <summary>
        /// Set from the constructor argument and later overwritten by UpdateToken.
        /// </summary>
        private string _fileName;

        public HelpDeskControl(string fileName)
        {
            InitializeComponent();
            LogService.LogDebug($"Ctor: Webview: {this.webView.Tag}");
            // InitializeAsync is async void, so the constructor returns while browser setup is
            // still running.
            InitializeAsync();
            _fileName = fileName;
        }

        private async void InitializeAsync()
        {
            LogService.LogDebug("Initialize webview async");
            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
            // Subscribing before EnsureCoreWebView2Async ensures the completion event cannot fire
            // before a handler is attached.
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

            await ComSafeExecutor.ExecuteAsync(
                  async () =>
                  {
                      // This flag lets the page start media playback without a user click.
                      var options = new CoreWebView2EnvironmentOptions("--autoplay-policy=no-user-gesture-required");
                      // A null browser folder selects the installed WebView2 runtime, and the
                      // second argument sets the user data folder.
                      var environment = await CoreWebView2Environment.CreateAsync(null,
                          Utility.GetEnvironmentPathForWebView(), options);
                      await webView.EnsureCoreWebView2Async(environment);
                  },
                  () =>
                  {
                      // This delegate records in config that the WebView2 runtime is not
                      // installed.
                      configService.GetConfig().IsWebview2RuntimeInstalled = false;
                  },
                  nameof(HelpDeskControl) + ".InitializeWebView2",
                  PptMode.Unknown, CpModule.Unknown, 1, 200);
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender,
           CoreWebView2InitializationCompletedEventArgs e)
        {
            LogService.LogDebug("WebView_CoreWebView2InitializationCompleted");
            // Attaching here means messages are handled only after the core browser exists.
            webView.WebMessageReceived += WebView_WebMessageReceived;
        }

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // A message that is not a string or not valid JSON throws further down and ends in
                // the outer catch, where it is only logged.
                string json = e.TryGetWebMessageAsString();
                LogService.LogDebug($"WebMessage: " + json);
                var payload = JsonConvert.DeserializeObject<RootPayload>(json);
                // A payload of JSON null deserializes to null and is ignored.
                if (payload == null)
                {
                    return;
                }

                // A Type that matches none of these branches is silently ignored.
                if (payload.Type == PayloadStatus.CloseHelpDeskRequest)
                {
                    MessengerHelper.BroadcastMessage(new CloseHelpDeskMessage());
                }
                else if (payload.Type == PayloadStatus.GetSelectedPptShapeDataRequest)
                {
                    MessengerHelper.BroadcastMessage(new UseCurrentSelectedShapeMessage());
                }
                else if (payload.Type == PayloadStatus.InsertMoveableObjectRequest)
                {
                    // Data is forwarded unchanged as the base64 image.
                    MessengerHelper.BroadcastMessage(new InsertMoveableObjectAsShapeMessage
                    {
                        Base64ImageData = payload.Data
                    });
                }
                else if (payload.Type == PayloadStatus.OpenBrowserRequest)
                {
                    // Only absolute http or https links pass. A mailto or file link is rejected,
                    // and a relative path like "/help" fails the absolute parse.
                    if (!Uri.TryCreate(payload.Data, UriKind.Absolute, out var link)
                        || (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps))
                    {
                        LogService.LogDebug("Rejected non-web link from WebView payload");
                        return;
                    }

                    // This inner catch keeps a launch failure from being logged as a malformed
                    // message.
                    try
                    {
                        ProcessHelper.Start(payload.Data);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogDebug("Failed to open browser from WebView payload: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug("Malformed web message received from WebView: " + ex.Message);
            }
        }

        /// <summary>
        /// Handlers are removed before the control is disposed, so no events reach this object
        /// afterward. The elapsed time is logged in milliseconds.
        /// </summary>
        public void Dispose()
        {
            LogService.LogDebug($"WebView dispose: {this.webView.Tag}");
            var dtStart = DateTime.Now;
            webView.CoreWebView2InitializationCompleted -= WebView_CoreWebView2InitializationCompleted;
            webView.WebMessageReceived -= WebView_WebMessageReceived;
            webView.Dispose();
            var dtComplete = DateTime.Now;
            LogService.LogDebug($"Dispose time: {(dtComplete - dtStart).TotalMilliseconds}");
        }

        public void InitSource(bool isHelp)
        {
            LogService.LogDebug($"InitSource");
            IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
            // The page path is the configured base plus "/helpdesk", or plus "/movable" when
            // isHelp is false. A base that is not an absolute URI makes the Uri constructor throw.
            var uri = new Uri(configService.GetUrlConfig().WebView + "/helpdesk");
            if (!isHelp)
            {
                uri = new Uri(configService.GetUrlConfig().WebView + "/movable");
            }
            LogService.LogDebug($"Webview uri: {uri}");
            // Assigning Source starts navigation to the chosen page.
            webView.Source = uri;
        }

        public void UpdateToken(string token)
        {
            // The token replaces the constructor's fileName in the same field.
            _fileName = token;
        }
    }
}
