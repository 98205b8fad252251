/*
 * Declares a COM interface that exposes only ForeColor, at dispatch id 101. ForeColor gets and
 * sets a ColorFormat that is marshalled as a COM interface, and through it a fill colour is read
 * or changed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[ComImport]
[TypeIdentifier]
[Guid("000C0314-0000-0000-C000-000000000046")]
public interface FillFormat : _IMsoDispObj
{
    [DispId(101)]
    ColorFormat ForeColor
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(101)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Interface)]
        set;
    }
}
