/*
 * Code-behind for an empty activity slide-show view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.ActivityControls
{
    public partial class ActivitySlideShowControl : UserControl
    {
        public ActivitySlideShowControl()
        {
            this.InitializeComponent();
        }
    }
}
