using System.Runtime.InteropServices;

namespace SHDocVw
{
    [Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IWebBrowser
    {
    }

    /// <summary>
    /// A shell or browser window as Shell.Windows() lists it; its members are IWebBrowser2's.
    /// </summary>
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface InternetExplorer : IWebBrowser2
    {
    }
}
