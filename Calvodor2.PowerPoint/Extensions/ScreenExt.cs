/*
 * Reads the DPI Windows reports for the monitor showing a WinForms Screen. It gets the monitor
 * handle from User32, then asks Shcore for the DPI of the requested type.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class ScreenExt
    {
        [DllImport("User32.dll")]
        private static extern nint MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        [DllImport("Shcore.dll")]
        private static extern nint GetDpiForMonitor([In] nint hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

        public static void GetDpi(this Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            // The point sits one pixel inside the screen's top-left corner, so it lies on this
            // screen.
            var monitor = MonitorFromPoint(new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2); // 2 = MONITOR_DEFAULTTONEAREST
            GetDpiForMonitor(monitor, dpiType, out dpiX, out dpiY);
        }
    }
}
