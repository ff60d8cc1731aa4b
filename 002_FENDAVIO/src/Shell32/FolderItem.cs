/*
 * Declares the shell folder item dispatch interface. It exposes a read-write Name and, for
 * shortcut items, the link object read through GetLink.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Shell32
{
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            // Getter and setter share DispId 0, and strings travel as BSTRs.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Returns the link object of a shortcut item through IDispatch.
        /// </summary>
        [DispId(1610743813)]
        ShellLinkObject GetLink
        {
            // The link comes back as IDispatch, typed as ShellLinkObject, and its members are then
            // called late-bound.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743813)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}
