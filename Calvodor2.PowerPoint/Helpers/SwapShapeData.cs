/*
 * Groups a PowerPoint shape with its Activity and an image string; these objects are the values of
 * the nested SwapShapes map.
 */
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Microsoft.Office.Interop.PowerPoint;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;

namespace Calvodor2.PowerPoint.Helpers
{
    public class SwapShapeData
    {
        public Shape ActiveShape { get; set; }
        public Activity Activity { get; set; }
        public string ActivityImage { get; set; }
    }
}
