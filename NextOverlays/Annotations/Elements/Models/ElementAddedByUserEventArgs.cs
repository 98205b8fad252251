/*
 * Event data carrying one settable Type, ElementType, and nothing else.
 */
using System;

namespace NextOverlays.Annotations.Elements.Models
{
    public class ElementAddedByUserEventArgs : EventArgs
    {
        public Type ElementType { get; set; }
    }
}
