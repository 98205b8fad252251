/*
 * Asks the user for a folder.
 */
namespace CalvoDor2.Controls.Services.Interfaces
{
    public interface IOpenFolderDialogService
    {
        /// <summary>
        /// The chosen folder's path, or null when the user cancels.
        /// </summary>
        string OpenFolder();
    }
}
