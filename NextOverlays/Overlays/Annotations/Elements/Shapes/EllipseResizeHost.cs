/*
 * An ellipse annotation host that adds only its own default style key and its ElementType to what
 * it inherits.
 */
using System.Windows;
using NextOverlays.Annotations.Elements.Base;
using NextOverlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    /// <summary>
    /// Ellipse annotation, drawn by its template in Themes/Generic.xaml.
    /// </summary>
    public class EllipseResizeHost : ShapesHostBase
    {
        /// <summary>
        /// Overriding the default style key makes WPF look up the style keyed by this exact type,
        /// so the ellipse gets its own template.
        /// </summary>
        static EllipseResizeHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EllipseResizeHost), new FrameworkPropertyMetadata(typeof(EllipseResizeHost)));
        }

        public EllipseResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
        }

        public override ElementType ElementType => ElementType.Ellipse;
    }
}
