/*
 * Declares slide-show backend operations: starting and ending a show, registering the show window
 * with web-view and slide-manager services, and reconnecting the presenter. Start and reconnect
 * both take a slide count and an audience-viewer flag.
 */
using CalvoDor2.Controls.Services.Interfaces;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    public interface ISlideShowBackendService
    {
        void StartSlideShow(int slideCount, bool isAudienceViewerEnabled, bool immediately = false);
        void EndSlideShow(bool postMessage = true, bool unRegister = true);
        void RegisterServices(Microsoft.Office.Interop.PowerPoint.SlideShowWindow window, IShowWebViewService showWebviewService, SlideManagerService managerService, string pptName);
        void ReConnectPresenter(int slideCount, bool isShowAudienceSlideViewer);
    }
}
