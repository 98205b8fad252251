/*
 * Declares showing a save-file dialog for a suggested file name and returning a string result.
 */
namespace Calvodor2.PowerPoint.Services.Interfaces
{
    public interface IOpenSaveFileDialogService
    {
        string OpenSaveFileDialog(string fileName);
    }
}
