/*
 * The user32.dll calls the controls make on native window handles: rectangles, focus, finding a
 * window, and the minimize button and Alt+Tab style bits.
 */
using System;
using System.Runtime.InteropServices;

namespace CalvoDor2.Controls.Helpers
{
    public static class User32
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        /// <summary>
        /// Sequential layout sends the four ints to the native RECT in the order left, top, right,
        /// bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Gives the whole window, frame included, in screen coordinates, unlike GetClientRect,
        /// whose left and top are always 0.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, ref Rect rect);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// A read, change and write of the style: only the minimize bit is cleared and every other
        /// bit is written back as it was. Both return values are ignored, so a failure passes
        /// silently.
        /// </summary>
        public static void DisableMinimizeButton(IntPtr hWnd)
        {
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_MINIMIZEBOX);
        }

        public static void EnableMinimizeButton(IntPtr hWnd)
        {
            // The same read and write as DisableMinimizeButton, but it sets the bit.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) | WS_MINIMIZEBOX);
        }

        /// <summary>
        /// A tool window has no Alt+Tab entry.
        /// </summary>
        public static void HideFromAltTab(IntPtr hWnd)
        {
            // Only the tool window bit is added, and the other extended style bits are kept.
            SetWindowLong(hWnd, GWL_EXSTYLE, GetWindowLong(hWnd, GWL_EXSTYLE) | WS_EX_TOOLWINDOW);
        }
    }
}
