/*
 * Checks GenerateCsvService against two fakes. The dialog fake records the suggested file name and
 * answers with a chosen path. The alert fake records the icon of the last alert shown. The content
 * is expected at the chosen path as UTF-8 with a byte order mark. A path that cannot be written
 * should end in an error alert and no file, not an exception.
 */
using System;
using System.IO;
using Calvodor2.PowerPoint.Services;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    public class CsvTests
    {
        private class ChosenFile : IOpenSaveFileDialogService
        {
            public string Path;
            public string Asked;

            public string OpenSaveFileDialog(string fileName)
            {
                Asked = fileName;
                return Path;
            }
        }

        private class Alerts : IMessageBoxService
        {
            public AlertDialogIcon? Shown;

            public bool ShowAlert(string text, AlertDialogIcon icon, IntPtr owner = default, bool isShowdialog = true)
            {
                Shown = icon;
                return true;
            }

            public void CloseAlert()
            {
            }
        }

        [Fact]
        public void TheResultsAreWrittenAsUtf8WhereTheUserChose()
        {
            // A GUID name in the temp folder keeps each run's file apart from any other.
            var dialog = new ChosenFile { Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv") };

            new GenerateCsvService(dialog, new Alerts()).GenerateCsv(new CsvInfo { FileName = "results.csv", CsvContent = "name,answer\nZoë,Ja" });

            Assert.Equal("results.csv", dialog.Asked);
            var bytes = File.ReadAllBytes(dialog.Path);
            // EF BB BF is the UTF-8 byte order mark. File.ReadAllText drops it, so the next
            // assertion compares the text alone, ë included.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
            Assert.Equal("name,answer\nZoë,Ja", File.ReadAllText(dialog.Path));
        }

        [Fact]
        public void AFileThatCannotBeWrittenIsReportedToTheUser()
        {
            // The GUID folder is never created, so writing results.csv inside it fails.
            var dialog = new ChosenFile { Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), "results.csv") };
            var alerts = new Alerts();

            new GenerateCsvService(dialog, alerts).GenerateCsv(new CsvInfo { FileName = "results.csv", CsvContent = "name,answer" });

            Assert.False(File.Exists(dialog.Path));
            Assert.Equal(AlertDialogIcon.Error, alerts.Shown);
        }
    }
}
