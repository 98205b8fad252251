/*
 * Runs ExportPdfService's private ExportPdf through reflection on fresh presentations and reads
 * the file it returns as text. With IncludeWhiteboard false, whiteboard slides are hidden only for
 * the export and visible again afterwards, also when the export returns null. With SelectedOnly,
 * only the selected slide is written.
 */
using System.IO;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Services;
using CalvoDor2.Core.DTO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// Export PDF hides whiteboard slides for the export only, when the user leaves them out.
    /// </summary>
    [Collection(PptFixture.Collection)]
    public class ExportPdfTests
    {
        private static string Export(ExportPdf info)
        {
            // The service is built with null. The method returns the written file's path, or null
            // when it fails, and the file is then read as text.
            var path = typeof(ExportPdfService).GetMethod("ExportPdf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(new ExportPdfService(null), new object[] { info }) as string;
            return File.ReadAllText(path);
        }

        [Fact]
        public void WhiteboardSlidesAreLeftOutOfThePdfAndShownAgainAfterwards()
        {
            var presentation = PptFixture.NewPresentation(3);
            presentation.Slides[2].AddWhitebaordTagMetadata();

            // No presentation is passed in: the export acts on the one NewPresentation just made.
            var pdf = Export(new ExportPdf { IncludeWhiteboard = false, IncludeAnnotations = false });

            // Each exported slide shows up as a label such as Slide 2 (ID 257), so the whiteboard
            // slide 2 must be absent.
            Assert.Contains("Slide 1 ", pdf);
            Assert.DoesNotContain("Slide 2 ", pdf);
            Assert.Contains("Slide 3 ", pdf);
            Assert.Equal(MsoTriState.msoFalse, presentation.Slides[2].SlideShowTransition.Hidden);
        }

        [Fact]
        public void WhenTheExportFailsTheWhiteboardSlidesAreShownAgain()
        {
            // A one-slide presentation whose only slide is a whiteboard. The export is expected to
            // return null, and the slide must still be visible afterwards.
            var presentation = PptFixture.NewPresentation(1);
            presentation.Slides[1].AddWhitebaordTagMetadata();

            var path = typeof(ExportPdfService).GetMethod("ExportPdf", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(new ExportPdfService(null), new object[] { new ExportPdf { IncludeWhiteboard = false, IncludeAnnotations = false } });

            Assert.Null(path);
            Assert.Equal(MsoTriState.msoFalse, presentation.Slides[1].SlideShowTransition.Hidden);
        }
    
        [Fact]
        public void WithSelectedOnlyTheSelectedSlideIsExported()
        {
            var presentation = PptFixture.NewPresentation(3);
            presentation.Slides[2].Select();

            var pdf = Export(new ExportPdf { SelectedOnly = true, IncludeWhiteboard = true, IncludeAnnotations = true });

            // The file holds exactly one slide label, slide 2's.
            Assert.Equal("Slide 2 (ID 257)", pdf.Trim());
        }
    }
}
