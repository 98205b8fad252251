/*
 * Settings of a slide-drawing activity, bound to SlideDrawingUserControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class SlideDrawingUserControl : UserControl
    {
        public SlideDrawingUserControl()
        {
            this.InitializeComponent();
        }
    }
}
