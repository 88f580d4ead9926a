/*
 * Declares Excel's Border and Borders objects for COM interop, each bound late through IDispatch.
 * Borders selects one Border by an XlBordersIndex, through its default indexer or through
 * get_Item, and can also set one color for all of its edges.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A single edge, exposing only its line style.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020854-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface Border
    {
        /// <summary>
        /// Line style as a VARIANT under dispatch id 119.
        /// </summary>
        [DispId(119)]
        object LineStyle { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(119)]
            get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            [DispId(119)]
            set; }
    }

    /// <summary>
    /// The edge collection; it is enumerable, so its edges can be walked in a foreach loop.
    /// </summary>
    [ComImport]
    [Guid("00020855-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Borders : System.Collections.IEnumerable
    {
        /// <summary>
        /// Color applied across the collection, under dispatch id 99.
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
        /// Dispatch id 0 marks the COM default member, so borders[index] maps to it.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        Border this[[In] XlBordersIndex Index] {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get;
        }
        /// <summary>
        /// Item is the same edge as the default member, called as a method.
        /// </summary>
        [DispId(170)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Border get_Item([In] XlBordersIndex Index);
    }
}
