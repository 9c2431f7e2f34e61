/*
 * Declares a COM interop view of the MSHTML document interface that exposes only execCommand,
 * called through IDispatch by DispId 1065, with TypeIdentifier matching it to the real interface
 * by GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeIdentifier]
    [ComImport]
    [Guid("332c4425-26cb-11d0-b483-00c04fd90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        [DispId(1065)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In, Optional, DefaultParameterValue(false)] bool showUI, [In, Optional, MarshalAs(UnmanagedType.Struct)] object value);
    }
}
