/*
 * Converts native Win32 rectangles and points to WPF types, and scales rectangles down by DPI
 * factors.
 */
using System.Windows;
using User32 = NextOverlays.Utilities.User32;

namespace NextOverlays.Extensions
{
    public static class RectExtensions
    {
        public static Rect ToRect(this User32.Rect rect)
        {
            // Built from two corners, so WPF orders the coordinates and the size is never
            // negative.
            return new Rect(new Point(rect.left, rect.top), new Point(rect.right, rect.bottom));
        }

        public static Point ToPoint(this User32.POINT point)
        {
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Divides position and size by the scale factors, e.g. left 300 and width 200 at factor
        /// 2.0 give left 150 and width 100.
        /// </summary>
        public static Rect ToDpiAware(this Rect rect, double dpiX, double dpiY)
        {
            double width = rect.Width / dpiX;
            double height = rect.Height / dpiY;
            double x = rect.Left / (float)dpiX;
            double y = rect.Top / (float)dpiY;
            return new Rect(x, y, width, height);
        }
    }
}
