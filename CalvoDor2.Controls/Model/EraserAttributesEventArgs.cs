/*
 * Event data carrying the eraser's thickness and point-erase mode.
 */
using System;

namespace CalvoDor2.Controls.Model
{
    public class EraserAttributesEventArgs : EventArgs
    {
        public double Thickness { get; set; }

        public bool IsEraseByPoint { get; set; }
    }
}
