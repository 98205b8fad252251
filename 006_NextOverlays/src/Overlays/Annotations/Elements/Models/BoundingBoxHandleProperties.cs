using System.Windows.Media;

namespace Overlays.Annotations.Elements.Models
{
    /// <summary>
    /// Settings shared by every annotation host of one overlay: how the selection handles look and
    /// the font size new text boxes start with.
    /// </summary>
    public class BoundingBoxHandleProperties
    {
        public double HandleSize { get; set; } = 8;

        public Brush HandleFill { get; set; } = Brushes.White;

        public Brush HandleStroke { get; set; } = Brushes.DodgerBlue;

        public double TextFontSize { get; set; } = 24;
    }
}
