/*
 * Code-behind for an empty audio-recording view that only loads its markup.
 */
using System.Windows.Controls;

namespace CalvoDor2.Controls.View.UserControls.Activities
{
  public partial class AudioRecordUserControl : UserControl
  {
    public AudioRecordUserControl()
    {
      this.InitializeComponent();
    }
  }
}
