/*
 * Event data for text color; BgColor is nullable, so null means no background color is given.
 */
using System;
using System.Windows.Media;

namespace CalvoDor2.Controls.Model
{
    public class TextAttributesEventArgs : EventArgs
    {
        public Color Color { get; set; }

        public Color? BgColor { get; set; }
    }
}
