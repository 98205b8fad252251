/*
 * Event data describing the active inking tool: cursor and pointer kind, an image path, the
 * InkCanvas editing mode, and the pen, shape, text and eraser settings that go with it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;

namespace NextOverlays.Models
{
    public class InkingModeChangedEventArgs : EventArgs
    {
        public CursorMode CursorMode { get; set; }
        public PointerType PointerType { get; set; }
        public string ImagePath { get; set; }
        public InkCanvasEditingMode EditingMode { get; set; }
        public DrawingAttributes DrawingAttributes { get; set; }
        public ShapeAttributes ShapeAttributes { get; set; }
        public TextAttributes TextAttributes { get; set; }
        public double EraserThickness { get; set; }
    }
}
