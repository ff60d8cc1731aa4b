/*
 * Declares the late-bound browser window interface. It redeclares Name and LocationURL so their
 * getters are dispatched by the given IDs and return BSTRs as strings.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SHDocVw
{
    /// <summary>
    ///  shell web instance
    /// </summary>
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        [DispId(0)]
        new string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Dispatch ID 211 reads the window's current location URL.
        /// </summary>
        [DispId(211)]
        new string LocationURL { [MethodImpl(MethodImplOptions.InternalCall), DispId(211)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
