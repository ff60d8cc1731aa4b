using System;
using System.Runtime.InteropServices;

namespace FENDAVIO.Helper
{
    /// <summary>
    /// Starts the WebClient (WebDAV redirector) service without administrator rights: the
    /// service is trigger-started by an event of its ETW provider, which any user may write.
    /// </summary>
    public static class WebClientStarter
    {
        private static Guid WebClientTrigger = new Guid("22B6D684-FA63-4578-87C9-EFFCBE6643C7");

        [StructLayout(LayoutKind.Sequential)]
        private struct EVENT_DESCRIPTOR
        {
            public ushort Id;
            public byte Version;
            public byte Channel;
            public byte Level;
            public byte Opcode;
            public ushort Task;
            public ulong Keyword;
        }

        [DllImport("advapi32.dll")]
        private static extern uint EventRegister(ref Guid providerId, IntPtr callback, IntPtr context, out long handle);

        [DllImport("advapi32.dll")]
        private static extern uint EventWrite(long handle, ref EVENT_DESCRIPTOR descriptor, uint count, IntPtr data);

        [DllImport("advapi32.dll")]
        private static extern uint EventUnregister(long handle);

        public static void startService()
        {
            if (EventRegister(ref WebClientTrigger, IntPtr.Zero, IntPtr.Zero, out long handle) != 0) return;
            try
            {
                var descriptor = new EVENT_DESCRIPTOR { Id = 1, Level = 4 };
                EventWrite(handle, ref descriptor, 0, IntPtr.Zero);
            }
            finally
            {
                EventUnregister(handle);
            }
        }
    }
}
