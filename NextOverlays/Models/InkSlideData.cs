/*
 * In-memory annotations of one slide: its id and number, a strokes id, the WPF ink strokes and the
 * placed UI elements.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;

namespace NextOverlays.Models
{
    internal class InkSlideData
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string StrokesId { get; set; }
        public StrokeCollection Strokes { get; set; }
        public List<UIElement> Elements { get; set; }
    }
}
