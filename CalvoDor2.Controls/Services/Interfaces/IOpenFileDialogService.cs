/*
 * Asks the user for an existing file.
 */
namespace CalvoDor2.Controls.Services.Interfaces
{
    public interface IOpenFileDialogService
    {
        /// <summary>
        /// The chosen file's path, or null when the user cancels.
        /// </summary>
        string OpenFile(string filter);
    }
}
