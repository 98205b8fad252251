/*
 * A rectangle annotation host that adds only its own default style key and its ElementType to what
 * it inherits.
 */
using System.Windows;
using NextOverlays.Annotations.Elements.Base;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    /// <summary>
    /// Rectangle annotation, drawn by its template in Themes/Generic.xaml.
    /// </summary>
    public class RectangleResizeHost : ShapesHostBase
    {
        /// <summary>
        /// Keying the default style to this exact type gives the rectangle its own template instead
        /// of one looked up for a base class.
        /// </summary>
        static RectangleResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RectangleResizeHost), new FrameworkPropertyMetadata(typeof(RectangleResizeHost)));
        }

        public RectangleResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
        }

        public override ElementType ElementType => ElementType.Rectangle;
    }
}
