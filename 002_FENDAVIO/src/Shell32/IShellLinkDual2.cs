/*
 * Declares the shortcut link dispatch interface. It redeclares the inherited Path and Description
 * properties and the SetIconLocation and Save methods with their dispatch IDs, so late-bound calls
 * reach the right members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    [Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    [TypeIdentifier]
    public interface IShellLinkDual2 : IShellLinkDual
    {
        /// <summary>
        /// Path and Description each use one DispId for both get and set, with strings sent as
        /// BSTRs.
        /// </summary>
        [DispId(1610743808)]
        new string Path { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743808)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743808)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(1610743810)]
        new string Description { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743810)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743810)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743822)]
        new void SetIconLocation([In, MarshalAs(UnmanagedType.BStr)] string bs, [In] int iIcon);
        /// <summary>
        /// vWhere is optional and is marshaled as a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743823)]
        new void Save([In, Optional, MarshalAs(UnmanagedType.Struct)] object vWhere);
    }
}
