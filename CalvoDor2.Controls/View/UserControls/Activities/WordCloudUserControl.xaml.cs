/*
 * Settings of a word-cloud activity, bound to WordCloudUserControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class WordCloudUserControl : UserControl
    {
        public WordCloudUserControl()
        {
            this.InitializeComponent();
        }
    }
}
