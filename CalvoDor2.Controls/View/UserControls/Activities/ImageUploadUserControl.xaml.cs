/*
 * Settings of an image-upload activity, bound to ImageUploadUserControlViewModel.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
    public partial class ImageUploadUserControl : UserControl
    {
        public ImageUploadUserControl()
        {
            this.InitializeComponent();
        }
    }
}
