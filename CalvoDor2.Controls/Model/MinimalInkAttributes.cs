/*
 * Reduced form of InkItemAttributes holding only color, thickness and selection, with no commands
 * or change notification, so it can be passed around as plain data.
 */
using System.Windows.Media;

namespace CalvoDor2.Controls.Model
{
    public class MinimalInkAttributes
    {
        /// <summary>
        /// Holds the Ink color
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Holds the Ink sthickness
        /// </summary>
        public double Thickness { get; set; }

        /// <summary>
        /// Holds if this is selected
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
