/*
 * Shows a save dialog that lists only CSV files, pre-filled with the given name, and returns the
 * chosen path, or null when the user cancels or closes it.
 */
using Calvodor2.PowerPoint.Services.Interfaces;
using Microsoft.Win32;

namespace Calvodor2.PowerPoint.Services
{
    public class OpenSaveFileDialogService : IOpenSaveFileDialogService
    {
        public string OpenSaveFileDialog(string fileName)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "CSV file (*.csv)|*.csv",
                FileName = fileName
            };
            var result = dialog.ShowDialog();
            return result == true ? dialog.FileName : null;
        }
    }
}
