/*
 * The embedded browser opened from the slide-show toolbar: a window with one WebView2 that loads
 * the given address. Its page asks, with InsertAsSlide, for a picture of what it shows, which is
 * written to a PNG file and reported by OnPreviewImageGenerated with the file's path; its
 * SyncWebviewInstance messages are passed on by OnSyncWebviewMessage with their data.
 */
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;

namespace WebView2Browser
{
    public partial class BrowserWindow : Window
    {
        private readonly string _url;

        public event EventHandler<string> OnPreviewImageGenerated;
        public event EventHandler<string> OnSyncWebviewMessage;

        public BrowserWindow(string url)
        {
            InitializeComponent();
            _url = url;
        }

        private async void BrowserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var environment = await CoreWebView2Environment.CreateAsync(null, Utility.GetEnvironmentPathForWebView());
                await webView.EnsureCoreWebView2Async(environment);
                webView.WebMessageReceived += WebView_WebMessageReceived;
                webView.Source = new Uri(_url);
            }
            catch (Exception ex)
            {
                LogService.LogError("Embedded browser failed to start", ex, nameof(BrowserWindow_Loaded), PptMode.SlideShow, CpModule.CpWebviewControl);
            }
        }

        private async void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var payload = JsonConvert.DeserializeObject<RootPayload>(e.TryGetWebMessageAsString());
                if (payload == null)
                {
                    return;
                }

                if (payload.Type == PayloadStatus.InsertAsSlide)
                {
                    var path = Utility.GetInsertSlideImagePath();
                    using (var stream = File.Create(path))
                    {
                        await webView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
                    }
                    OnPreviewImageGenerated?.Invoke(this, path);
                }
                else if (payload.Type == PayloadStatus.SyncWebviewInstance)
                {
                    OnSyncWebviewMessage?.Invoke(this, payload.Data);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug("Embedded browser message failed: " + ex.Message);
            }
        }
    }
}
