using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace FENDAVIO.Helper.KnownFolders.RestartManager
{
    /// <summary>
    /// A Restart Manager session (rstrtmgr.dll): registers processes, shuts them down and starts
    /// them again, as Explorer is restarted to load a changed shell-extension setting.
    /// </summary>
    public class RestartManagerSession : IDisposable
    {
        public enum ShutdownType
        {
            Normal = 0,
            ForceShutdown = 1,
            ShutdownOnlyRegistered = 16
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications,
            RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmShutdown(uint pSessionHandle, int lActionFlags, IntPtr fnStatus);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmRestart(uint pSessionHandle, int dwRestartFlags, IntPtr fnStatus);

        private readonly uint handle;

        public RestartManagerSession()
        {
            int result = RmStartSession(out handle, 0, Guid.NewGuid().ToString("N"));
            if (result != 0) throw new Win32Exception(result);
        }

        public void RegisterProcess(params Process[] processes)
        {
            var apps = processes.Select(p =>
            {
                long start = p.StartTime.ToFileTime();
                return new RM_UNIQUE_PROCESS
                {
                    dwProcessId = p.Id,
                    ProcessStartTime = new System.Runtime.InteropServices.ComTypes.FILETIME { dwLowDateTime = (int)(start & 0xFFFFFFFF), dwHighDateTime = (int)(start >> 32) }
                };
            }).ToArray();
            int result = RmRegisterResources(handle, 0, null, (uint)apps.Length, apps, 0, null);
            if (result != 0) throw new Win32Exception(result);
        }

        public void Shutdown(ShutdownType type)
        {
            int result = RmShutdown(handle, (int)type, IntPtr.Zero);
            if (result != 0) throw new Win32Exception(result);
        }

        public void Restart()
        {
            int result = RmRestart(handle, 0, IntPtr.Zero);
            if (result != 0) throw new Win32Exception(result);
        }

        public void Dispose()
        {
            RmEndSession(handle);
        }
    }
}
