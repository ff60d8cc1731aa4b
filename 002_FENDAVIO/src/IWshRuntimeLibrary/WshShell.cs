using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Windows Script Host shell; CreateShortcut gives an IWshShortcut. Called through IDispatch
    /// by name.
    /// </summary>
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IWshShell
    {
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    [CoClass(typeof(WshShellClass))]
    public interface WshShell : IWshShell
    {
    }

    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [ComImport]
    public class WshShellClass
    {
    }
}
