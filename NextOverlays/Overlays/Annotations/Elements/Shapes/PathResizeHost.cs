/*
 * Subclasses ShapesHostBase, passing handle properties straight to the base constructor and adding
 * only its own default style key.
 */
using System.Windows;
using NextOverlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Models;

namespace Overlays.Annotations.Elements.Shapes
{
    public class PathResizeHost : ShapesHostBase
    {

        static PathResizeHost()
        {
            // Lets WPF find a theme style keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathResizeHost), new FrameworkPropertyMetadata(typeof(PathResizeHost)));
        }

        public PathResizeHost(BoundingBoxHandleProperties handleProperties) : base(handleProperties)
        {
        }
    }
}
