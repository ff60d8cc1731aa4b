/*
 * Declares the COM shell icon overlay identifier interface so managed code can call an overlay
 * handler's membership test, overlay icon query and priority query. Calls go through the IUnknown
 * vtable in declared order, so the three methods must keep this sequence.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FENDAVIO.Helper.SyncClientDetection
{
    /// <summary>
    /// COM interface  IShellIconOverlayIdentifier Shell Overlay Interface
    /// </summary>
    [ComImport]
    [ComVisible(false)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    public interface IShellIconOverlayIdentifier
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT as an int instead of throwing.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] String path, uint attributes);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, [Out] out int iconIndex, [Out] out uint flags);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetPriority([Out] out int priority);
    }
}
