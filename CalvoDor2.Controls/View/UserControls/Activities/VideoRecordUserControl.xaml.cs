/*
 * Settings of a video-upload activity, bound to VideoRecordUserControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class VideoRecordUserControl : UserControl
    {
        public VideoRecordUserControl()
        {
            this.InitializeComponent();
        }
    }
}
