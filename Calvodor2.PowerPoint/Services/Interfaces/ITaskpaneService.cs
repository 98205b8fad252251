/*
 * Declares task pane operations: adding a panel with two web-view services, sign-in state and a
 * token, then showing or hiding it and updating its state. It also covers disposing it by
 * presentation name, checking help-desk visibility and updating the token.
 */
using CalvoDor2.Controls.Services.Interfaces;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    public interface ITaskpaneService
    {
        void AddPanel(IShowWebViewService showWebViewService, IShowWebViewService tutorialWebviewService, bool isSignedIn, string token);
        void ShowTaskPane(bool show);
        void UpdatePanel(bool isSignedIn, bool isHelp = false, bool isMoveableAsset = false, bool byActivityButton = false);
        void Dispose(string pptName);
        bool IsHelpDeskIsVisible();
        void UpdateToken(string fullName);
    }
}
