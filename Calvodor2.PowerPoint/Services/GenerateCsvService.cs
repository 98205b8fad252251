/*
 * Asks the user for a save location, suggesting the given file name, and writes the supplied CSV
 * text there as UTF-8. A null or empty result from the dialog writes nothing. Any failure, from
 * the dialog or the write, is logged and reported in an error alert rather than thrown.
 */
using System;
using System.IO;
using System.Text;

using Calvodor2.Logging;
using Calvodor2.PowerPoint.Services.Interfaces;

using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;

namespace Calvodor2.PowerPoint.Services;

internal class GenerateCsvService : IGenerateCsvService
{
    #region Variables

    private IOpenSaveFileDialogService _openSaveFileDialogService;
    private IMessageBoxService _messageBoxService;

    #endregion

    #region Constructor

    public GenerateCsvService(IOpenSaveFileDialogService openSaveFileDialogService, IMessageBoxService messageBoxService)
    {
        _openSaveFileDialogService = openSaveFileDialogService;
        _messageBoxService = messageBoxService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Generates csv and saves to the given location.
    /// </summary>
    /// <param name="csvInfo">The CSV Info</param>
    public void GenerateCsv(CsvInfo csvInfo)
    {
        try
        {
            var fileName = _openSaveFileDialogService.OpenSaveFileDialog(csvInfo.FileName);
            if (!string.IsNullOrEmpty(fileName))
            {
                // Overwrites an existing file at the chosen path; Encoding.UTF8 also writes a
                // byte-order mark at the start.
                File.WriteAllText(fileName, csvInfo.CsvContent, Encoding.UTF8);
            }
        }
        catch (Exception ex)
        {
            LogService.LogError("Failed to save the CSV file.", ex, nameof(GenerateCsv));
            _messageBoxService.ShowAlert(TranslationHelper.Translate("Failed to save the CSV file"), AlertDialogIcon.Error);
        }
    }

    #endregion
}
