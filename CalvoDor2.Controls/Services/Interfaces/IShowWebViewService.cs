/*
 * The contract of one web view page window (ShowWebViewService): set it up, post payloads to its
 * page, show, hide, size and restore it, hand its page messages to a subscriber, and open the
 * embedded browser beside it. The PostWebMessage overloads are the call forms the add-in uses;
 * each ends in the first one.
 */
using Calvodor2.Logging.Model;
using CalvoDor2.Controls.Events;
using CalvoDor2.Core.Model;
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace CalvoDor2.Controls.Services.Interfaces
{
    public interface IShowWebViewService
    {
        event Action<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        event Action WebViewCoreInitialized;
        event Action<WebviewVisibilityChanged> WebViewVisibilityChanged;

        string WebViewName { get; set; }

        Task Initialize(IntPtr owner, SizeF size, PptMode mode, string pptName, string name);

        void PostWebMessage(object payload, bool showWebViewWindow = true, WebViewOpenMode mode = WebViewOpenMode.Window, NetworkStatus status = NetworkStatus.Online,
            bool isInEditMode = false, bool isSlideShowOnBoarding = false);

        /// <summary>
        /// Call form with shouldReload: posts like the first overload, with networkStatus as the
        /// status; the page is not reloaded.
        /// </summary>
        void PostWebMessage(object payload, bool showWebViewWindow, bool shouldReload, NetworkStatus networkStatus = NetworkStatus.Online);

        /// <summary>
        /// Call form that names the payload postData; posts like the first overload.
        /// </summary>
        void PostWebMessage(object postData);

        /// <summary>
        /// Call forms that name their only flag: isHideWebView true posts without showing the
        /// window and false shows it; isInternalUrl true shows it.
        /// </summary>
        void PostWebMessage(object payload, bool? isHideWebView = null, bool? isInternalUrl = null);

        /// <summary>
        /// Call form of the slide-show onboarding page: shown in openMode and kept above other
        /// windows.
        /// </summary>
        void PostWebMessage(object payload, WebViewOpenMode openMode, NetworkStatus ignoreCondition, bool isAddPrefix,
            bool isShowSimpleErrorMessage, bool focusWhenWebviewReady);

        void PostWebMessageImmediately(object payload);

        void SetWebViewSizeAndMode(PayloadStatus type, NetworkStatus status, bool isSlideShowOnBoarding = false);

        void HideWebView();

        void MinimizeWebView();

        void MaximizeWebView();

        void RestoreWebView();

        void WebViewToDefaultSize();

        void FocusWebViewWindow();

        void CloseWebView();

        void ReloadPresenter();

        bool RegisterEvent();

        void UnRegisterEvent();

        Task SaveAsImage(string filePath);

        Task OpenEmbeddedBrowser(IntPtr handle);

        void UpdatePptName(string fullName);
    }
}
