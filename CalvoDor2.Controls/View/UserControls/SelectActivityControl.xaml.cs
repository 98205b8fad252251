/*
 * The task pane's activity picker: one button per activity type, each asking
 * SelectActivityControlViewModel to insert that type.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    public partial class SelectActivityControl : UserControl
    {
        public SelectActivityControl()
        {
            InitializeComponent();
        }
    }
}
