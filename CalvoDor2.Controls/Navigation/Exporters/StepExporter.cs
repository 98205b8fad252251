/*
 * Writes a slide, or a single shape, as a PNG picture to a new file in the temp folder and returns
 * its path. The export runs on the caller's thread, the one that may use the PowerPoint objects.
 */
using CalvoDor2.Core.Helpers;
using Microsoft.Office.Interop.PowerPoint;
using System.Threading.Tasks;

namespace CalvoDor2.Controls.Navigation.Exporters
{
    public static class StepExporter
    {
        /// <summary>
        /// width and height are in points, as the slide master gives them; highResolution doubles
        /// the picture's pixel size.
        /// </summary>
        public static Task<string> SaveSlideImage(Slide slide, float width, float height, bool highResolution)
        {
            var scale = highResolution ? 2 : 1;
            var path = Utility.GetInsertSlideImagePath();
            slide.Export(path, "PNG", (int)(width * scale), (int)(height * scale));
            return Task.FromResult(path);
        }

        public static string SaveShapeImageExport(Shape shape)
        {
            var path = Utility.GetInsertSlideImagePath();
            shape.Export(path, PpShapeFormat.ppShapeFormatPNG);
            return path;
        }
    }
}
