/*
 * Tells the user that the WebView2 runtime the web panels need is missing, and opens its download
 * page on request.
 */
using CalvoDor2.Controls.Helpers;
using System;
using System.Windows;
using System.Windows.Interop;

namespace CalvoDor2.Controls.View.Dialog
{
    public partial class Webview2RuntimeMissingDialog : Window
    {
        private const string DownloadUrl = "https://developer.microsoft.com/microsoft-edge/webview2/";

        public Webview2RuntimeMissingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the dialog above the native window, PowerPoint's.
        /// </summary>
        public void SetOwner(IntPtr owner)
        {
            new WindowInteropHelper(this).Owner = owner;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.Start(DownloadUrl);
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
