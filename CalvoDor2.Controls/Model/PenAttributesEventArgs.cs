/*
 * Event data carrying the pen color and stroke thickness for a change.
 */
using System;
using System.Windows.Media;

namespace CalvoDor2.Controls.Model
{
    public class PenAttributesEventArgs : EventArgs
    {
        public Color Color { get; set; }

        public double Thickness { get; set; }
    }
}
