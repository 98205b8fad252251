/*
 * The task pane shown to a signed-out user: a sign-in button for SignInPanelControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    public partial class SignInPanelControl : UserControl
    {
        public SignInPanelControl()
        {
            InitializeComponent();
        }
    }
}
