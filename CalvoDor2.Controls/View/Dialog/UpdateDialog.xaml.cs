/*
 * Shows a modal update notice with an OK button that only closes it. When the update info asks for
 * release notes, a Learn More button is also shown, and clicking it opens the stored release notes
 * URL and then closes the dialog.
 */
using CalvoDor2.Controls.Model;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace CalvoDor2.Controls.View.Dialog
{
    /// <summary>
    /// Interaction logic for UpdateDialog.xaml
    /// </summary>
    public partial class UpdateDialog : Window
    {
        private string _releaseNotesUrl;

        public UpdateDialog(string text, UpdateInfo info)
        {
            InitializeComponent();

            updateText.Text = text;

            // The button is shown and the URL stored together. The Learn More handler therefore
            // only becomes reachable once a URL from the info is in place.
            if (info.PromptReleaseNote)
            {
                cancelLearnMoreBtn.Visibility = Visibility.Visible;
                _releaseNotesUrl = info.ReleaseNoteUrl;
            }
        }

        public static void ShowUpdateDialog(string text, UpdateInfo info, nint owner)
        {
            UpdateDialog dialog = new UpdateDialog(text, info);
            // Giving the dialog a native owner handle keeps it above that window, and it is what
            // CenterOwner centers on.
            WindowInteropHelper helper = new WindowInteropHelper(dialog)
            {
                Owner = owner
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Under .NET Framework, ProcessStartInfo uses shell execution by default, so a URL opens
        /// in the default handler.
        /// </summary>
        private void cancelLernMoreBtn_Click(object sender, RoutedEventArgs e)
        {
            //Open Url
            Process.Start(new ProcessStartInfo(_releaseNotesUrl));
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
