/*
 * Declares the browser application dispatch interface that IWebBrowser2 extends, redeclaring only
 * the Name getter.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace SHDocVw
{
    /// <summary>
    /// shell web instance
    /// </summary>
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface IWebBrowserApp : IWebBrowser
    {
        /// <summary>
        /// DispId 0 makes Name the default member, matching the DefaultMember attribute.
        /// </summary>
        [DispId(0)]
        new string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAsAttribute(UnmanagedType.BStr)] get; }

    }
}
