/*
 * A line annotation whose placement, length and rotation all come from TwoPointsHostBase; this
 * class only adds its style key and its kind.
 */
using System.Windows;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    /// <summary>
    /// Straight line annotation between two points.
    /// </summary>
    public class LineResizeHost : TwoPointsHostBase
    {
        /// <summary>
        /// The style keyed by this type supplies the template that draws the line inside the
        /// rotated strip.
        /// </summary>
        static LineResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LineResizeHost), new FrameworkPropertyMetadata(typeof(LineResizeHost)));
        }

        public LineResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
        }

        public override ElementType ElementType => ElementType.Line;
    }
}
