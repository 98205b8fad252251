/*
 * Event data for a selection change: the selected element's type, stroke color and optional fill,
 * plus a flag for an empty selection.
 */
using NextOverlays.Annotations.Elements.Models;
using System;
using System.Windows.Media;

namespace NextOverlays.Models
{
    public class ElementSelectionChangedEventArgs : EventArgs
    {
        public ElementType ElementType { get; set; }
        public Color? Fill { get; set; }
        public Color Stroke { get; set; }
        public bool IsFilled { get; set; }
        public bool IsSelectedNone { get; set; }
    }
}
