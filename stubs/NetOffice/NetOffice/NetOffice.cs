// Stand-in for NetOffice's core assembly (NetOffice.dll), which no registry serves: only what the
// add-ins call. Office is not here, so a host (examples/OfficeHost, the tests) plays its part: it
// creates the add-in, hands it a stand-in Application through IDTExtensibility2.OnConnection and
// then raises the host's events through that Application's documents.
using System;

namespace NetOffice
{
    /// <summary>Base of every Office object wrapper; disposing a wrapper leaves its object alone.</summary>
    public partial class COMObject : IDisposable
    {
        public void Dispose() { }
    }
}

namespace NetOffice.Tools
{
    public enum LoadBehavior { LoadAtStartup = 3 }

    public enum ext_ConnectMode { ext_cm_AfterStartup = 0 }

    public enum ext_DisconnectMode { }

    public delegate void OnConnectionEventHandler(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);

    /// <summary>Names an add-in class for registration in Office.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class COMAddinAttribute : Attribute
    {
        public COMAddinAttribute(string name, string description, LoadBehavior loadBehavior) { }
    }

    /// <summary>
    /// Common part of the hosts' COMAddin bases: when Office connects, the host's Application is
    /// kept and OnConnection is raised.
    /// </summary>
    public abstract partial class COMAddinBase : Native.IDTExtensibility2
    {
        public event OnConnectionEventHandler OnConnection;

        /// <summary>Keeps the Application Office handed over, typed for the host.</summary>
        protected abstract void SetApplication(object application);

        void Native.IDTExtensibility2.OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            SetApplication(application);
            OnConnection?.Invoke(application, connectMode, addInInst, ref custom);
        }

        void Native.IDTExtensibility2.OnDisconnection(ext_DisconnectMode removeMode, ref Array custom) { }
        void Native.IDTExtensibility2.OnAddInsUpdate(ref Array custom) { }
        void Native.IDTExtensibility2.OnStartupComplete(ref Array custom) { }
        void Native.IDTExtensibility2.OnBeginShutdown(ref Array custom) { }
    }
}

namespace NetOffice.Tools.Native
{
    /// <summary>The interface through which Office loads, connects and unloads a COM add-in.</summary>
    public partial interface IDTExtensibility2
    {
        void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
