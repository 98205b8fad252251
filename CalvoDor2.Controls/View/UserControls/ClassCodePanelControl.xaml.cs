/*
 * Code-behind for the class code panel that does nothing beyond loading its XAML layout in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    /// <summary>
    /// Interaction logic for ClassCodePanelControl.xaml
    /// </summary>
    public partial class ClassCodePanelControl : UserControl
    {
        public ClassCodePanelControl()
        {
            InitializeComponent();

        }
    }
}
