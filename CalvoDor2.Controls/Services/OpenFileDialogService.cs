/*
 * IOpenFileDialogService over the Windows Forms open-file dialog.
 */
using CalvoDor2.Controls.Services.Interfaces;
using System.Windows.Forms;

namespace CalvoDor2.Controls.Services
{
    /// <summary>
    /// Shows a modal dialog and disposes it once the choice is read; any result but OK gives null.
    /// </summary>
    public class OpenFileDialogService : IOpenFileDialogService
    {
        public string OpenFile(string filter)
        {
            // filter uses the Windows Forms pattern form, such as "Images|*.png;*.jpg".
            using (var dialog = new OpenFileDialog { Filter = filter })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }
    }
}
