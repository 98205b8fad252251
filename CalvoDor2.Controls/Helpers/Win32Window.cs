/*
 * Wraps a raw window handle in the Windows Forms IWin32Window interface, so a handle taken from
 * elsewhere can be passed where Windows Forms expects an owner window.
 */
using System;
using System.Windows.Forms;

namespace CalvoDor2.Controls.Helpers
{

    /// <summary>
    /// Implements the <see cref="System.Windows.Forms.IWin32Window"/> interface
    /// based on a windows <see cref="nint"/>.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.IWin32Window" />
    public class Win32Window : IWin32Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Win32Window"/> class.
        /// </summary>
        /// <param name="handle">The windows handle.</param>
        public Win32Window(nint handle)
        {
            // The handle is stored as given, with no check.
            Handle = handle;
        }

        /// <summary>
        /// Gets the window handle encapsulated in this instance.
        /// </summary>
        public nint Handle { get; }
    }
}
