/*
 * Event data carrying a shape's color, its toolbar shape and whether it is filled.
 */
using System;
using System.Windows.Media;

namespace CalvoDor2.Controls.Model
{
    public class ShapeAttributesEventArgs : EventArgs
    {
        public Color Color { get; set; }

        public ToolBarShape Shape { get; set; }

        public bool IsFilled { get; set; }
    }
}
