/*
 * IOpenFolderDialogService over the Windows Forms folder dialog.
 */
using CalvoDor2.Controls.Services.Interfaces;
using System.Windows.Forms;

namespace CalvoDor2.Controls.Services
{
    /// <summary>
    /// Shows a modal folder browser and disposes it once SelectedPath is read; any result but OK
    /// gives null.
    /// </summary>
    public class OpenFolderDialogService : IOpenFolderDialogService
    {
        public string OpenFolder()
        {
            // No description, root or starting folder is set, so the dialog opens with its
            // defaults.
            using (var dialog = new FolderBrowserDialog())
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
