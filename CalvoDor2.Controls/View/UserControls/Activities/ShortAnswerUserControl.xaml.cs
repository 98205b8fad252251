/*
 * Settings of a short-answer activity, bound to ShortAnswerUserControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class ShortAnswerUserControl : UserControl
    {
        public ShortAnswerUserControl()
        {
            this.InitializeComponent();
        }
    }
}
