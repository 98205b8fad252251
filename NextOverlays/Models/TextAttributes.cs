/*
 * Colors for text boxes: the text color and an optional background color.
 */
using System.Windows.Media;

namespace NextOverlays.Models
{
    public class TextAttributes
    {
        public Color TextColor { get; set; }
        public Color? BgColor { get; set; }
    }
}
