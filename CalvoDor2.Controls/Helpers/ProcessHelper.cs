/*
 * Opens a web address or a file with the program Windows associates with it.
 */
using System.Diagnostics;

namespace CalvoDor2.Controls.Helpers
{
    public static class ProcessHelper
    {
        public static void Start(string fileNameOrUrl)
        {
            Process.Start(new ProcessStartInfo(fileNameOrUrl) { UseShellExecute = true });
        }
    }
}
