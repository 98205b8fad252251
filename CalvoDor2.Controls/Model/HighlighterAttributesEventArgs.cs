/*
 * Event data carrying the highlighter color and height for a change.
 */
using System;
using System.Windows.Media;

namespace CalvoDor2.Controls.Model
{
    public class HighlighterAttributesEventArgs : EventArgs
    {
        public Color Color { get; set; }

        public double Height { get; set; }
    }
}
