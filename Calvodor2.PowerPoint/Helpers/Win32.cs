/*
 * Reads the scale factor of the screen showing PowerPoint's active window, relative to 96 DPI, and
 * finds the PowerPoint frame window by its class name.
 */
using CalvoDor2.Core.Helpers;
using System;
using System.Runtime.InteropServices;
using Calvodor2.PowerPoint.Extensions;

namespace Calvodor2.PowerPoint.Helpers
{
    public class Win32
    {
        public static double GetMainWindowDpi()
        {
            //https://stackoverflow.com/questions/21450060/how-to-get-zoom-level-of-ms-powerpoint-2013-with-vsto
            var window = ComSafeExecutor.Execute(
                action: () => new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND),
                fallback: () => IntPtr.Zero,
                context: $"{nameof(Win32)}.{nameof(GetMainWindowDpi)}.GetActiveWindowHWND",
                maxRetries: 1,
                delayMs: 200,
                preCondition: () => (Globals.ThisAddIn?.Application?.ActiveWindow != null)
                );

            // A zero handle means the COM lookup had no active window or failed after its retry,
            // so the unscaled factor 1 is returned.
            if(window == IntPtr.Zero)
                return 1; // Default DPI if the application is not available or in an invalid state
            
            System.Windows.Forms.Screen.FromHandle(window).GetDpi(DpiType.Effective, out var x, out _);

            // For example, an effective DPI of 144 gives 144 / 96 = 1.5.
            return x / 96.0;
        }

        public static IntPtr GetPPtMainWindow()
        {
            return CalvoDor2.Controls.Helpers.User32.FindWindow("PPTFrameClass", null);
        }
    }
}
