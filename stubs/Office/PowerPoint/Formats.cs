// Stands in for PowerPoint's ColorFormat, FillFormat, LineFormat and ShadowFormat
// (Microsoft.Office.Interop.PowerPoint): plain values; RGB is the BGR-packed integer Office uses.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ColorFormat
    {
        public int RGB { get; set; }
    }

    public class FillFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public ColorFormat ForeColor { get; } = new ColorFormat { RGB = 0xC47244 };

        public ColorFormat BackColor { get; } = new ColorFormat { RGB = 0xFFFFFF };

        public float Transparency { get; set; }

        public MsoTriState TextureTile { get; set; } = MsoTriState.msoTrue;

        /// <summary>
        /// Does nothing here; in PowerPoint it makes the fill a uniform solid colour.
        /// </summary>
        public void Solid()
        {
        }

        /// <summary>
        /// Ignores the file here; PowerPoint tiles that picture across the fill.
        /// </summary>
        public void UserTextured(string TextureFile)
        {
        }
    }

    public class LineFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public ColorFormat ForeColor { get; } = new ColorFormat { RGB = 0x9E480E };

        public float Weight { get; set; } = 0.75f;

        public float Transparency { get; set; }

        public MsoArrowheadStyle EndArrowheadStyle { get; set; } = MsoArrowheadStyle.msoArrowheadNone;

        public MsoArrowheadLength EndArrowheadLength { get; set; } = MsoArrowheadLength.msoArrowheadLengthMedium;
    }

    public class ShadowFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;

        public MsoShadowStyle Style { get; set; } = MsoShadowStyle.msoShadowStyleOuterShadow;

        public ColorFormat ForeColor { get; } = new ColorFormat();

        public float Blur { get; set; }

        public float Size { get; set; } = 100;

        public float OffsetX { get; set; }

        public float OffsetY { get; set; }

        public float Transparency { get; set; }

        public MsoTriState Obscured { get; set; } = MsoTriState.msoFalse;
    }
}
