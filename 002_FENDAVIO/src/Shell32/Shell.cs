using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// The Shell automation object (IShellDispatch), created by new through its class id. Its
    /// members are called through IDispatch by name.
    /// </summary>
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    [CoClass(typeof(ShellClass))]
    public interface Shell
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder NameSpace([In, MarshalAs(UnmanagedType.Struct)] object vDir);

        /// <summary>
        /// The open shell windows, each one an SHDocVw.InternetExplorer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic Windows();
    }

    [Guid("13709620-C279-11CE-A49E-444553540000")]
    [ComImport]
    public class ShellClass
    {
    }

    [Guid("88A05C00-F000-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IShellLinkDual
    {
    }

    /// <summary>
    /// A shortcut as the shell hands it out; its members are IShellLinkDual2's.
    /// </summary>
    [Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface ShellLinkObject : IShellLinkDual2
    {
    }
}
