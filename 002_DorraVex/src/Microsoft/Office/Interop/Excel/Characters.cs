/*
 * Declares Excel's Characters object for COM interop, exposing only its Font and binding late
 * through IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [TypeIdentifier]
    [Guid("00020878-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface Characters
    {
        /// <summary>
        /// Returns the font of this character range as an interface pointer.
        /// </summary>
        [DispId(146)]
        Microsoft.Office.Interop.Excel.Font Font { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(146)]
            get; }
    }
}
