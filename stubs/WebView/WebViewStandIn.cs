// Stands in for CalvoDor2.Controls' ShowWebViewService (a WebView2 page in a WPF window), which can't run under
// Mono: it shows nothing and keeps, per web view, the payload types the add-in posts to it; its
// snapshot is a blank picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Calvodor2.Logging.Model;
using CalvoDor2.Controls.Events;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Microsoft.Web.WebView2.Core;

namespace Stubs
{
    public class WebViewStandIn : IShowWebViewService
    {
        public static readonly List<string> Posted = new List<string>();

        public event Action<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event Action WebViewCoreInitialized;
        public event Action<WebviewVisibilityChanged> WebViewVisibilityChanged;

        public string WebViewName { get; set; }

        /// <summary>
        /// Only the name is kept: no WebView2 control is created, no window is opened and none of
        /// the three events is ever raised. The service being imitated shows its page in WebView2
        /// inside a WPF window.
        /// </summary>
        public Task Initialize(IntPtr owner, SizeF size, PptMode mode, string pptName, string name)
        {
            WebViewName = name;
            return Task.CompletedTask;
        }

        private void Post(object payload)
        {
            lock (Posted)
            {
                Posted.Add($"{WebViewName ?? "(not started)"}: {(payload as RootPayload)?.Type.ToString() ?? (payload as string == "" ? "(empty)" : payload)}");
            }
        }

        public void PostWebMessage(object payload, bool showWebViewWindow = true, WebViewOpenMode mode = WebViewOpenMode.Window, NetworkStatus status = NetworkStatus.Online,
            bool isInEditMode = false, bool isSlideShowOnBoarding = false) => Post(payload);
        public void PostWebMessage(object payload, bool showWebViewWindow, bool shouldReload, NetworkStatus networkStatus = NetworkStatus.Online) => Post(payload);
        public void PostWebMessage(object postData) => Post(postData);
        public void PostWebMessage(object payload, bool? isHideWebView = null, bool? isInternalUrl = null) => Post(payload);
        public void PostWebMessage(object payload, WebViewOpenMode openMode, NetworkStatus ignoreCondition, bool isAddPrefix,
            bool isShowSimpleErrorMessage, bool focusWhenWebviewReady) => Post(payload);
        public void PostWebMessageImmediately(object payload) => Post(payload);
        public void SetWebViewSizeAndMode(PayloadStatus type, NetworkStatus status, bool isSlideShowOnBoarding = false) { }
        public void HideWebView() { }
        public void MinimizeWebView() { }
        public void MaximizeWebView() { }
        public void RestoreWebView() { }
        public void WebViewToDefaultSize() { }
        public void FocusWebViewWindow() { }
        public void CloseWebView() { }
        public void ReloadPresenter() { }
        public bool RegisterEvent() => true;
        public void UnRegisterEvent() { }
        /// <summary>
        /// A blank picture of the page, as the web view's snapshot.
        /// </summary>
        public Task SaveAsImage(string filePath)
        {
            using (var picture = new Bitmap(64, 48))
            {
                picture.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
            }
            return Task.CompletedTask;
        }
        public Task OpenEmbeddedBrowser(IntPtr handle) => Task.CompletedTask;
        public void UpdatePptName(string fullName) { }
    }
}
