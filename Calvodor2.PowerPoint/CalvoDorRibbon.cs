/*
 * Backs the add-in's ribbon tab with button handlers and display state. Each handler looks up the
 * active presentation's PowerPointMain through Globals.ThisAddIn and forwards the click to it.
 * When the add-in is not set or the active presentation has no parts, the null-conditional call
 * makes the click do nothing. The display properties are computed from two values that only
 * messenger handlers change, so they never change from a click on the tab.
 */
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.ViewModel;
using CalvoDor2.Controls.Enums;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Controls.Model;
using GalaSoft.MvvmLight.Messaging;

namespace Calvodor2.PowerPoint
{
    /// <summary>
    /// The add-in's ribbon tab: one method per button, each calling the command of the active
    /// presentation's PowerPointMain. RibbonInValidateMessage refreshes what the tab shows for the
    /// user, and the sign-in button waits while a web view is still starting.
    /// </summary>
    public class CalvoDorRibbon
    {
        public CalvoDorRibbon()
        {
            // Both registrations use Messenger.Default with this instance as recipient and no
            // token, and they last as long as the messenger keeps them.
            Messenger.Default.Register<RibbonInValidateMessage>(this, OnRibbonInValidateMessageReceived);
            Messenger.Default.Register<Webview2InitializationMessage>(this, OnWebview2InitializationMessageReceived);
        }

        /// <summary>
        /// Starts as an empty LoginInfo rather than null, so the derived properties can be read
        /// before the first RibbonInValidateMessage arrives.
        /// </summary>
        public LoginInfo LoginInfo { get; private set; } = new LoginInfo();

        public bool IsWebViewPreparing { get; private set; }

        public bool IsSignInVisible => !LoginInfo.IsSignedIn;

        public bool IsSignInEnabled => !IsWebViewPreparing;

        /// <summary>
        /// Shown only for a signed-in user who is not on Pro; signed out, the sign-in button shows
        /// instead and this stays hidden.
        /// </summary>
        public bool IsUpgradeVisible => LoginInfo.IsSignedIn && !LoginInfo.IsOnPro;

        public string UserName => LoginInfo.Name;

        public string UserAvatar => LoginInfo.Avatar;

        /// <summary>
        /// Evaluated again on every click, so each command goes to whichever presentation is active
        /// at that moment, not the one active when the ribbon was built.
        /// </summary>
        private PowerPointMain Main => Globals.ThisAddIn?.ActivePowerPointMain;

        private void OnRibbonInValidateMessageReceived(RibbonInValidateMessage obj)
        {
            LogService.LogDebug($"{nameof(OnRibbonInValidateMessageReceived)}: IsSignedIn={obj.Info.IsSignedIn}");
            // The whole LoginInfo is replaced, and this class raises no change notification, so
            // the tab's values change only where these properties are read again.
            LoginInfo = obj.Info;
        }

        private void OnWebview2InitializationMessageReceived(Webview2InitializationMessage obj)
        {
            // While true, IsSignInEnabled is false and the sign-in button is greyed out.
            IsWebViewPreparing = obj.IsPreparing;
        }

        public void SignIn() => Main?.SignIn();

        public void InsertActivity(ActivityType type) => Main?.InsertActivity(type.ToCoreType());

        public void ShowActivityPane()
        {
            // The pane is switched to the activity view before it is shown, so it opens on that
            // view; visibility uses PresentationStatus.IsSignedIn, not this class's LoginInfo.
            Main?.SetTaskpaneToActivityType();
            Main?.ShowTaskPane(true, PresentationStatus.IsSignedIn);
        }

        public void ShowDraggableObjects() => Main?.ShowDraggableTaskpane();

        /// <summary>
        /// The returned value is discarded, so the click does not wait for the profile to open.
        /// </summary>
        public void ShowProfile() => _ = Main?.ShowProfile();

        public void ShowSettings() => _ = Main?.ShowSettings();

        public void ShowAbout() => _ = Main?.ShowAbout();

        public void Upgrade() => Main?.Upgrade();

        public void ShowTutorial() => Main?.ShowTutorial();

        public void ShowLibrary() => Main?.ShowLibrary();

        public void ShowSavedClasses() => Main?.ShowSavedClasses();

        public void ShowWhiteboardBackground() => Main?.ShowWhiteboardBackground();

        public void ShowReferFriend() => _ = Main?.ShowReferFriend();

        public void LeaderBoard() => Main?.LeaderBoard();

        public void ExportPdf() => Main?.StartExportPDF();

        public void ShowQuizSummary() => Main?.ShowQuizSummary();

        public void DeleteAllResponses() => Main?.DeleteAllResponses();

        public void DeleteAnnotationsAndWhiteboards() => Main?.DeleteAllAnnotationsAndWhiteboards();

        public void ResetMovableObjects() => Main?.ResetMovableObjects();

        public void ShowHelp() => Main?.ShowHelp();

        public void OpenSubscriptionPage() => Main?.OpenSubscriptionPage();

        public void OpenReports() => Main?.OpenReports();

        public void OpenProfile() => Main?.OpenProfile();

        public void ClearEmbeddedBrowserStorage() => Main?.ClearEmbeddedBrowserStorage();

        public void LogOut() => Main?.LogOut();
    }
}
