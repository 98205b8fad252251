/*
 * Holds process-wide state in static members: the presentation name, a slide show window, sign-in
 * and slide show flags, and a two-level map of SwapShapeData that starts empty.
 */
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging;
using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using Calvodor2.Logging.Model;

namespace Calvodor2.PowerPoint.Helpers
{
    public static class PresentationStatus
    {
        public static string PresentationName;
        public static Microsoft.Office.Interop.PowerPoint.SlideShowWindow SlideShowWindow;
        public static bool IsSignedIn { get; set; }

        public static bool IsInSlideShow = false;

        public static Dictionary<string, Dictionary<int, SwapShapeData>> SwapShapes { get; set; }
            = new Dictionary<string, Dictionary<int, SwapShapeData>>();
    }
}
