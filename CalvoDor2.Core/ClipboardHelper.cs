using System.Text;
using System.Windows.Forms;

namespace CalvoDor2.Core
{
    public static class ClipboardHelper
    {
        private const string Header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
        private const string StartFragment = "<html><body><!--StartFragment-->";
        private const string EndFragment = "<!--EndFragment--></body></html>";

        /// <summary>
        /// Puts the HTML on the clipboard in the clipboard's HTML format (with its byte-offset
        /// header), with the plain text beside it. Must run on an STA thread.
        /// </summary>
        public static void CopyToClipboard(string html)
        {
            html = html ?? string.Empty;
            var headerLength = string.Format(Header, 0, 0, 0, 0).Length;
            var startFragment = headerLength + Encoding.UTF8.GetByteCount(StartFragment);
            var endFragment = startFragment + Encoding.UTF8.GetByteCount(html);
            var endHtml = endFragment + Encoding.UTF8.GetByteCount(EndFragment);
            var data = string.Format(Header, headerLength, endHtml, startFragment, endFragment) + StartFragment + html + EndFragment;

            var dataObject = new DataObject();
            dataObject.SetData(DataFormats.Html, data);
            dataObject.SetData(DataFormats.Text, html);
            Clipboard.SetDataObject(dataObject, true);
        }
    }
}
