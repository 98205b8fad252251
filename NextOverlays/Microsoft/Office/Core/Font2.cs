/*
 * Declares a COM font interface with three members: Size as a float at dispatch id 9, a read-only
 * Fill at id 15 that returns a FillFormat, and Name at id 30 as a BSTR string. A font's colour is
 * reached through Fill, then ForeColor, then RGB. TypeIdentifier lets the runtime treat it as the
 * same type as the matching interop interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[ComImport]
[TypeIdentifier]
[Guid("000C039A-0000-0000-C000-000000000046")]
public interface Font2 : _IMsoDispObj
{
    [DispId(9)]
    float Size
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        [param: In]
        set;
    }

    [DispId(15)]
    FillFormat Fill
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(15)]
        get;
    }

    [DispId(30)]
    string Name
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(30)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set;
    }
}
