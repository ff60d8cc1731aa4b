using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// Represents a Shell folder - not the same as the file system based folders.
    /// </summary>
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    [DefaultMember("Title")]
    [TypeIdentifier]
    public interface Folder
    {
        /// <summary>
        /// Dispatch ID 0 is the default member, so Title is also what late-bound default access
        /// returns.
        /// </summary>
        [DispId(0)]
        string Title { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Dispatch IDs must match the Shell32 type library exactly, since calls go by ID, not by
        /// name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743812)]
        [return: MarshalAsAttribute(UnmanagedType.Interface)]
        FolderItems Items();
    }
}
