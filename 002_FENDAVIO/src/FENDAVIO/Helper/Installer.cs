using System;
using System.Windows;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using System.Management;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using IWshRuntimeLibrary;
using FENDAVIO.Extensions;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Threading;

namespace FENDAVIO.Helper
{
    class Installer
    {
        /// <summary>
        /// Installs the running executable and launches the installed copy; it ends by terminating
        /// the current process, so nothing after the call ever runs.
        /// </summary>
        public static void Install()
        {
            // Adding to trusted zones
            ReportDownloader.AddTrustedZones();
            
            string tempFileLocation = FENDAVIO.Extensions.AssemblyAccessor.AssemblyLocation;
            string tempFileName = FENDAVIO.Extensions.AssemblyAccessor.AssemblyName;
            string programFilesLocation = @"C:\Program Files\Contoso\Cloud Drive Mapper";

            try {
                Process cmd = new Process();
                // One elevated, hidden cmd chain: WebClient registry values, then delete, create
                // and copy into the install folder. The choice commands act as short delays
                // between steps.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    Verb = "runas",
                    Arguments = $"/C " +
                        $"choice /C Y /N /D Y /T 1 " +

                        $"& " +
                        $"REG ADD \"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\WebClient\\Parameters\" /v FileSizeLimitInBytes /t REG_dword /d {uint.MaxValue} /F " +

                        $"& " +
                        $"REG ADD \"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\WebClient\\Parameters\" /v SupportLocking /t REG_dword /d {0} /F " +

                        $"& " +
                        $"Del \"{programFilesLocation}\\{tempFileName}\" " +

                        $"/C " +
                        $"choice 3 " +

                        $"& " +
                        $"md \"{programFilesLocation}\" " +

                        $"choice 3 " +

                        $"& " +
                        $"copy \"{tempFileLocation}\" \"{programFilesLocation}\\{tempFileName}\""
                };
                cmd.StartInfo = startInfo;
                // Start does not wait for the copy to finish; the sleep below gives the chained
                // commands time to run.
                cmd.Start();
            } catch { }

            try {
                // A per-user Run entry, so the installed path starts at sign-in for this user
                // only; the path is quoted because it contains spaces.
                Microsoft.Win32.RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                rkApp.SetValue("CloudDriveMapper", "\"" + programFilesLocation + "\\" + tempFileName + "\"");
            } catch { }

            // A fixed five seconds, so the copied file exists before it is launched.
            Thread.Sleep(5000);

            try {
                System.Diagnostics.Process.Start(programFilesLocation + "\\" + tempFileName);
            } catch { }

            try
            {
                CreateShortcut("Cloud Drive Mapper", System.IO.Path.Combine(programFilesLocation, tempFileName));
            }
            catch { }

            // Exits with code 1 whether or not the steps above succeeded, since every failure is
            // swallowed.
            Environment.Exit(1);


        }

        public static void CreateShortcut(String shortcutName, string targetFileLocation)
        {
            AddShortcut(
                shortcutName: shortcutName,
                targetFileLocation: targetFileLocation);


        }

        /// <summary>
        /// Writes the shortcut under the all-users Start menu Programs folder, inside a subfolder
        /// that has the same name as the shortcut.
        /// </summary>
        static void AddShortcut(string shortcutName, string targetFileLocation)
        {
            string link = targetFileLocation;
            string commonStartMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            string appStartMenuPath = Path.Combine(commonStartMenuPath, "Programs", shortcutName);
            if (!Directory.Exists(appStartMenuPath)) Directory.CreateDirectory(appStartMenuPath);
            string shortcutPath = Path.Combine(appStartMenuPath, shortcutName + ".lnk");
            IWshShell wsh = new WshShell();
            IWshShortcut wshShortcut = (IWshShortcut)wsh.CreateShortcut(shortcutPath);

            wshShortcut.Description = Language.Resource.About_ProductName;
            wshShortcut.TargetPath = link;
            // Save overwrites any existing .lnk file at the same path.
            wshShortcut.Save();
        }

        



    }
}
