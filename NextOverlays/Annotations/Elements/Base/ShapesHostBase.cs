/*
 * Abstract base for shape hosts that adds nothing and passes handle properties straight to
 * BoundingBoxHostBase.
 */
using Overlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Models;

namespace NextOverlays.Annotations.Elements.Base
{
    public abstract class ShapesHostBase : BoundingBoxHostBase
    {
        protected ShapesHostBase(BoundingBoxHandleProperties handleProperties) : base(handleProperties) { }
    }
}
