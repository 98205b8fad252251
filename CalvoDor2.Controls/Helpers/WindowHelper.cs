/*
 * Remembers the PowerPoint window that owns the add-in's dialogs and the slide size last given, so
 * dialogs opened without an owner can find one.
 */
using System.Drawing;

namespace CalvoDor2.Controls.Helpers
{
    public static class WindowHelper
    {
        private static Win32Window _currentParent = new Win32Window(System.IntPtr.Zero);

        public static SizeF? Size { get; private set; }

        public static Win32Window GetCurrentParent()
        {
            return _currentParent;
        }

        public static void SetCurrentParent(Win32Window parent)
        {
            _currentParent = parent;
        }

        public static void SetSize(SizeF? size)
        {
            Size = size;
        }
    }
}
