using System.Runtime.InteropServices;

namespace GarriNia.UI
{
    // Default COM interfaces of the task-pane host controls that Office creates by ProgId. Office
    // calls nothing on them beyond IDispatch, so they declare no members.

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("6C0B5E7A-2F4D-4C1B-9E3A-1D7F0A8B4C21")]
    public interface IGeneralDataInputTaskPaneControl
    {
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("8E2D4F91-3A6B-4D0C-8B5E-2F1A9C7D6E32")]
    public interface IInvoiceDataInputTaskPaneControl
    {
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("A4F6B8C2-5D7E-4F1A-9C3B-4E2D8A6F0B43")]
    public interface IHelpTaskPaneControl
    {
    }
}
