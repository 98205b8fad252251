/*
 * Settings of a fill-in-the-blanks activity, bound to FillinBlanksUserControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class FillinBlanksUserControl : UserControl
    {
        public FillinBlanksUserControl()
        {
            this.InitializeComponent();
        }
    }
}
