/*
 * Declares the enumerable collection of shell folder items that Folder.Items returns, with indexed
 * lookup.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    [TypeIdentifier]
    public interface FolderItems : IEnumerable
    {
        /// <summary>
        /// The index is optional and is marshaled as a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743811)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem Item([In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
