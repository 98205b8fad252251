/*
 * A triangle annotation host that adds only its own default style key and its ElementType to what
 * it inherits.
 */
using System.Windows;
using NextOverlays.Annotations.Elements.Base;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    /// <summary>
    /// Triangle annotation, drawn by its template in Themes/Generic.xaml.
    /// </summary>
    public class TriangleResizeHost : ShapesHostBase
    {
        /// <summary>
        /// Keying the default style to this exact type gives the triangle its own template instead
        /// of one looked up for a base class.
        /// </summary>
        static TriangleResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TriangleResizeHost), new FrameworkPropertyMetadata(typeof(TriangleResizeHost)));
        }

        public TriangleResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
        }

        public override ElementType ElementType => ElementType.Triangle;
    }
}
