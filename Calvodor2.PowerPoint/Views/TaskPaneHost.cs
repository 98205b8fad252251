using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Calvodor2.Logging;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.View.UserControls;
using CalvoDor2.Controls.ViewModel;

namespace Calvodor2.PowerPoint.Views
{
    /// <summary>
    /// The Windows Forms control inside a presentation's task pane. It shows one of three WPF
    /// panels: the sign-in panel while signed out, the help desk (or the movable objects page),
    /// or the activity panel. The token is the presentation's full name, which scopes the panels'
    /// messages.
    /// </summary>
    public class TaskPaneHost : UserControl
    {
        private readonly ElementHost _elementHost;
        private readonly ActivityPanelControl _activityPanelControl;
        private readonly HelpDeskControl _helpDeskControl;
        private readonly SignInPanelControl _signInPanelControl;
        private readonly SignInPanelControlViewModel _signInPanelControlViewModel;

        public TaskPaneHost(IShowWebViewService showWebViewService, IShowWebViewService tutorialWebviewService, string token, bool isSignedIn, bool isHelp)
        {
            LogService.LogDebug("Ctor: TaskPaneHost(): " + token);
            _elementHost = new ElementHost { Dock = DockStyle.Fill };
            Controls.Add(_elementHost);

            _activityPanelControl = new ActivityPanelControl(showWebViewService, tutorialWebviewService, token, Handle);
            _helpDeskControl = new HelpDeskControl(token);
            _signInPanelControl = new SignInPanelControl();
            // The sign-in command sends its message on this token, where PowerPointMain listens.
            _signInPanelControlViewModel = (SignInPanelControlViewModel)_signInPanelControl.DataContext;
            _signInPanelControlViewModel.Token = token;

            UpdateControls(isSignedIn, isHelp);
        }

        /// <summary>
        /// Moves the panels' message token to the presentation's new name.
        /// </summary>
        public void UpdateToken(string token)
        {
            _activityPanelControl.UpdateToken(token);
            _helpDeskControl.UpdateToken(token);
            _signInPanelControlViewModel.Token = token;
        }

        /// <summary>
        /// Signed out always shows the sign-in panel. Signed in, help shows the help desk page,
        /// a movable asset the movable objects page, and anything else the activity panel.
        /// </summary>
        public void UpdateControls(bool isSignedIn, bool isHelp = false, bool isMoveableAsset = false, bool byActivityButton = false)
        {
            if (!isSignedIn)
            {
                _elementHost.Child = _signInPanelControl;
            }
            else if (isHelp || isMoveableAsset)
            {
                _helpDeskControl.InitSource(isHelp);
                _elementHost.Child = _helpDeskControl;
            }
            else
            {
                _elementHost.Child = _activityPanelControl;
            }
        }

        public bool IsHelpDeskIsVisible()
        {
            return _elementHost.Child == _helpDeskControl;
        }

        /// <summary>
        /// Logs what the pane holds, for a pane that shows up blank.
        /// </summary>
        public void DiagnoseTaskPaneState()
        {
            LogService.LogDebug($"[TaskPaneBlankDebug] TaskPaneHost: Name={Name}, Size={Width}x{Height}, Visible={Visible}, " +
                $"HandleCreated={IsHandleCreated}, Child={_elementHost.Child?.GetType().Name ?? "none"}, " +
                $"HostSize={_elementHost.Width}x{_elementHost.Height}");
        }

        public void DisposeWebview()
        {
            _helpDeskControl.Dispose();
            _activityPanelControl.Dispose();
        }
    }
}
