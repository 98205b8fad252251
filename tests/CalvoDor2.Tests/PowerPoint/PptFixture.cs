using System;
using System.IO;
using Calvodor2.PowerPoint;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// A PowerPoint stand-in with one presentation of blank slides in its window, given to the
    /// add-in the way the VSTO runtime gives it (without starting it).
    /// </summary>
    internal static class PptFixture
    {
        /// <summary>
        /// The add-in reaches PowerPoint through the static Globals, so tests that set it run one
        /// at a time.
        /// </summary>
        public const string Collection = "PowerPoint add-in";

        public static Presentation NewPresentation(int slideCount)
        {
            var application = new Application();
            new ThisAddIn(application);
            var presentation = application.Presentations.Add();
            for (int i = 1; i <= slideCount; i++)
            {
                presentation.Slides.Add(i, PpSlideLayout.ppLayoutBlank);
            }
            return presentation;
        }

        public static Shape AddButton(Slide slide)
        {
            var button = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 20, 20, 200, 45);
            button.Name = "btnFendelixActivityCp2";
            return button;
        }

        /// <summary>
        /// A 4x2 PNG file, as a response image or chart.
        /// </summary>
        public static string PngFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, Convert.FromBase64String(Png4x2));
            return path;
        }

        public const string Png4x2 = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAAEklEQVR4nGP4z8DwHxkzoAsAAA8hD/EEN8afAAAAAElFTkSuQmCC";
    }
}
