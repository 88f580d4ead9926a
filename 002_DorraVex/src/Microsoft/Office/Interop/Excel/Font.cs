/*
 * Declares the part of Excel's Font object that this program uses: bold, color, size and
 * superscript, each bound late through IDispatch by its dispatch id. Every property is typed
 * object because it is marshalled as a COM VARIANT, so callers pass or receive boxed values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [TypeIdentifier]
    [Guid("0002084D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface Font
    {
        /// <summary>
        /// Get and set both use dispatch id 96; the value crosses as a VARIANT.
        /// </summary>
        [DispId(96)]
        object Bold { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(96)]
            get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            [DispId(96)]
            set; }
        /// <summary>
        /// Uses dispatch id 99, the same id as Color on Interior and Borders.
        /// </summary>
        [DispId(99)]
        object Color { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(99)]
            get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            [DispId(99)]
            set; }
        /// <summary>
        /// Font size as a VARIANT under dispatch id 104.
        /// </summary>
        [DispId(104)]
        object Size { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(104)]
            get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            [DispId(104)]
            set; }
        /// <summary>
        /// Superscript flag as a VARIANT under dispatch id 178.
        /// </summary>
        [DispId(178)]
        object Superscript { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(178)]
            get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            [DispId(178)]
            set; }
    }
}
