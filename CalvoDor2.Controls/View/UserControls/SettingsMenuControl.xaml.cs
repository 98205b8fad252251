/*
 * The toolbar's settings menu; its buttons run the commands of the toolbar's view model.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    public partial class SettingsMenuControl : UserControl
    {
        public SettingsMenuControl()
        {
            InitializeComponent();
        }
    }
}
