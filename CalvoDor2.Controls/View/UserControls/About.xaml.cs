/*
 * The about page the web view window shows in place of its page when it is offline: the product
 * name and the installed version.
 */
using CalvoDor2.Core.Helpers;
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls
{
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            versionText.Text = "Version " + Utility.GetCalvoDorVersion();
        }
    }
}
