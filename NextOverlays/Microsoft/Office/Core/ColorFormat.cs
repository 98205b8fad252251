/*
 * Declares a COM interface whose single property, RGB, has dispatch id 0 and is the default
 * member. It is read and written as an int.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[ComImport]
[DefaultMember("RGB")]
[TypeIdentifier]
[Guid("000C0312-0000-0000-C000-000000000046")]
public interface ColorFormat : _IMsoDispObj
{
    [DispId(0)]
    int RGB
    {
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [param: In]
        set;
    }
}
