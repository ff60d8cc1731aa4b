using System;
using System.IO;
using System.Security.Principal;
using LANLALOR.CDM.Models;
using Microsoft.Win32;
using Models = LANLALOR.CDM.Models.SyncClientDetection;

namespace FENDAVIO.Helper.SyncClientDetection
{
    /// <summary>
    /// Lists the OneDrive sync clients signed in for this user, from the accounts the OneDrive
    /// client keeps under HKCU\Software\Microsoft\OneDrive\Accounts ("Business1", "Personal", …).
    /// </summary>
    public class OdSyncStatusWS : Models.IOdSyncStatusWS
    {
        private const string AccountsKey = @"Software\Microsoft\OneDrive\Accounts";

        public Models.StatusDetailCollection GetStatus()
        {
            var list = new Models.StatusDetailCollection();
            using (var accounts = Registry.CurrentUser.OpenSubKey(AccountsKey))
            {
                if (accounts == null) return list;
                string sid = WindowsIdentity.GetCurrent().User?.Value;
                foreach (var name in accounts.GetSubKeyNames())
                {
                    using (var account = accounts.OpenSubKey(name))
                    {
                        string folder = account?.GetValue("UserFolder") as string;
                        if (string.IsNullOrEmpty(folder)) continue;
                        list.Add(new Models.SyncClientDetectionStatusDetail
                        {
                            LocalPath = folder,
                            UserSID = sid,
                            UserName = account.GetValue("UserEmail") as string,
                            ServiceType = name.StartsWith("Business", StringComparison.OrdinalIgnoreCase) ? "OneDrive for Business" : "OneDrive " + name,
                            Status = Models.ServiceStatus.OnDemandOrUnknown,
                            StatusString = Models.ServiceStatus.OnDemandOrUnknown.ToString()
                        });
                    }
                }
            }
            return list;
        }
    }

    public static class SyncClientDetection
    {
        /// <summary>
        /// Copies the sync-detection files shipped beside the program (its SyncClientDetection
        /// folder) to GeneralSettings.SyncClientDetectionPath, as the co-authoring add-ins are
        /// copied from CoAuthAddIn.
        /// </summary>
        public static void CopyDLL()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncClientDetection");
            if (!Directory.Exists(source) || string.IsNullOrEmpty(GeneralSettings.SyncClientDetectionPath)) return;
            Directory.CreateDirectory(GeneralSettings.SyncClientDetectionPath);
            foreach (var file in Directory.GetFiles(source, "*.dll"))
                File.Copy(file, Path.Combine(GeneralSettings.SyncClientDetectionPath, Path.GetFileName(file)), true);
        }
    }
}
