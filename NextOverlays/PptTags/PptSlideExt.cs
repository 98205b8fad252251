using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace NextOverlays.PptTags
{
    public static class PptSlideExt
    {
        /// <summary>
        /// How many shapes on the slide carry readable movable metadata.
        /// </summary>
        public static int GetValidMovableShapesCount(this Slide slide)
        {
            return slide.Shapes.Cast<Shape>().Count(s => s.GetMovableAssetsMeta() != null);
        }
    }
}
