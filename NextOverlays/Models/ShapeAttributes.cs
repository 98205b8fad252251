/*
 * Settings for new shapes: color, whether filled, and the shape kind as a string.
 */
using System.Windows.Media;

namespace NextOverlays.Models
{
    public class ShapeAttributes
    {
        public Color Color { get; set; }
        public bool IsFilled { get; set; }
        public string Shape { get; set; }
    }
}
