/*
 * The task pane shown to a signed-out user: a sign-in button for SignInPanelControlViewModel.
 */
using CalvoDor2.Controls.ViewModel;
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    public partial class SignInPanelControl : UserControl
    {
        public SignInPanelControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The token the sign-in request is sent with.
        /// </summary>
        public void UpdateToken(string token)
        {
            (DataContext as SignInPanelControlViewModel).Token = token;
        }
    }
}
