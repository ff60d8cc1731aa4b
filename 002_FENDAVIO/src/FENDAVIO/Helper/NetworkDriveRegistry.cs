/*
 * Keeps Explorer's per-user MountPoints2 entries in line with the WebDav drive mappings held in
 * MappingDataList.AllMappings. Each method opens the MountPoints2 key for read/write and picks the
 * mappings whose drive letter or label matches the argument. It rebuilds a URL from each subkey
 * name and compares it with the mapping's URL. On a match it sets or deletes the _LabelFromReg
 * value, or deletes the whole subkey. ChangeLabel matches against primaryWebUrl, without regard to
 * case, for both http and https, and retries while the key is not yet present; the other methods
 * match AuthCheckUrl exactly, for https only.
 */
using System;
using FENDAVIO.Helper;
using FENDAVIO;
using System.Management.Automation;
using System.Timers;
using System.Web;
using System.Diagnostics;
using Microsoft.Win32;
using Logger;
using System.Windows.Interop;

using System.ServiceProcess;
using LANLALOR.CDM.Models;
using System.Threading;

namespace FENDAVIO.Helper
{
    /// <summary>
    /// Reads and changes the Explorer registry entries of mapped WebDav drives
    /// </summary>
    public class NetworkDriveRegistry
    {
        /// <summary>
        /// One logger shared by all static methods; only ChangeLabel writes to it.
        /// </summary>
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);

        /// <summary>
        /// changes the "label" for a WebDav drive in the windows registry
        /// </summary>
         public static bool ChangeLabel(string driveLabel, string driveLetter)
        {
            log.Entry((int)LogEvent.ChangeLabelHeader, EventLogEntryType.Information, true);
            bool changed = false;
            bool found = false;
            // ReadWriteSubTree lets subkeys opened from rkey with write access be changed.
            RegistryKey rkey= Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", RegistryKeyPermissionCheck.ReadWriteSubTree);
            // With no MountPoints2 key, the method returns false before anything is logged or
            // changed.
            if (rkey == null)
            {
                return false;
            }
            // Up to 6 passes with a 1 second sleep after each pass that finds nothing, so the
            // method waits about 6 seconds at most for Explorer to create the entry.
            int loop = 0;
            while (!found && loop < 6)
            {
                // Subkey names are read again on every pass, so a key created between passes is
                // seen.
                string[] subKeyNames = rkey.GetSubKeyNames();
                // test all drives from the MappingDataList
                foreach (MappingDataGeneric mappingData in MappingDataList.AllMappings)
                {
                    if (mappingData.driveLetter == driveLetter)
                    {
                        // test key names in registry
                        foreach (string subKeyname in subKeyNames)
                        {
                            string compareKeyname = "https:" + subKeyname.Replace("#", "/").Replace("@SSL/DavWWWRoot", "").Replace("/DavWWWRoot", "");
                            string compareKeyname2 = "https:" + subKeyname.Replace("#", "/").Replace("@SSL", "");
                            // The http variants apply the same rewriting, so a mapping URL that
                            // starts with http can also match.
                            string compareKeyname3 = "http:" + subKeyname.Replace("#", "/").Replace("@SSL/DavWWWRoot", "").Replace("/DavWWWRoot", "");
                            string compareKeyname4 = "http:" + subKeyname.Replace("#", "/").Replace("@SSL", "");
                            string compareSpUrl = mappingData.primaryWebUrl.ToString();
                            if (compareSpUrl.Equals(compareKeyname, StringComparison.InvariantCultureIgnoreCase)
                              || compareSpUrl.Equals(compareKeyname2, StringComparison.InvariantCultureIgnoreCase)
                              || compareSpUrl.Equals(compareKeyname + "/", StringComparison.InvariantCultureIgnoreCase)
                              || compareSpUrl.Equals(compareKeyname2 + "/", StringComparison.InvariantCultureIgnoreCase)
                               || compareSpUrl.Equals(compareKeyname3, StringComparison.InvariantCultureIgnoreCase)
                               || compareSpUrl.Equals(compareKeyname4, StringComparison.InvariantCultureIgnoreCase)
                               || compareSpUrl.Equals(compareKeyname3 + "/", StringComparison.InvariantCultureIgnoreCase)
                               || compareSpUrl.Equals(compareKeyname4 + "/", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Only SSL DavWWWRoot subkeys are written and counted as found. A
                                // URL match on any other key name leaves found false, and the
                                // retry loop continues.
                                if (subKeyname.Contains(@"@SSL#DavWWWRoot"))
                                {
                                    found = true;
                                    RegistryKey mountKey = rkey.OpenSubKey(subKeyname, true);
                                    // If the value does not exist, label is null, which differs
                                    // from any non-null driveLabel, so the value is then written.
                                    string label = (string)mountKey.GetValue("_LabelFromReg");
                                    if (label != driveLabel)
                                    {
                                        // The value is written only when it differs, so changed
                                        // reports a real write and not merely a match.
                                        mountKey.SetValue("_LabelFromReg", driveLabel, RegistryValueKind.String);
                                        changed = true;
                                    }
                                    mountKey.Close();
                                }
                            }
                        }
                    }
                    // Logged once per mapping on every pass, whether or not its letter matched,
                    // with the running changed flag.
                    log.Entry((int)LogEvent.ChangeLabelLoop, EventLogEntryType.Information, true,
                         string.Format("{0} {1} / {2}" , mappingData.driveLetter,  mappingData.driveLabel, changed));
                }
                loop++;
                if (!found)
                    System.Threading.Thread.Sleep(1000);
            }
            // The warning is written only after all passes fail to find a matching SSL DavWWWRoot
            // key.
            if (!found && !changed)
                log.Entry((int)LogEvent.ChangeLabelNotFound, EventLogEntryType.Warning, true, " " + driveLetter + " with label " + driveLabel);

            rkey.Close();
            // Returns false both when no key was found and when the label already had the
            // requested value.
            return changed;
        }

        /// <summary>
        /// deletes the "label" for a WebDav drive in the windows registry
        /// </summary>
        public static void DeleteLabel(string driveLetter)
        {


            // Unlike ChangeLabel, this method makes a single pass with no retry and no logging.
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (rkey == null)
            {
                return;
            }
            string[] subKeyNames = rkey.GetSubKeyNames();
            // test all drives from the MappingDataList
            foreach (MappingDataGeneric mappingData in MappingDataList.AllMappings)
            {
                if (mappingData.driveLetter == driveLetter)
                {
                    // test key names in registry
                    foreach (string subKeyname in subKeyNames)
                    {
                        // Only "@SSL/DavWWWRoot" is stripped here, not a bare "/DavWWWRoot", and
                        // only https forms are built.
                        string compareKeyname = "https:" + subKeyname.Replace("#", "/").Replace("@SSL/DavWWWRoot", "");
                        string compareKeyname2 = "https:" + subKeyname.Replace("#", "/").Replace("@SSL", "");
                        // The match uses AuthCheckUrl with case-sensitive == comparison, not the
                        // primaryWebUrl that ChangeLabel uses.
                        string compareSpUrl = mappingData.AuthCheckUrl.ToString();
                        if (compareSpUrl == compareKeyname
                          || compareSpUrl == compareKeyname2
                          || compareSpUrl == compareKeyname + "/"
                          || compareSpUrl == compareKeyname2 + "/"
                          )
                        {
                                 // The false argument makes DeleteValue return quietly when
                                 // _LabelFromReg is already absent.
                                 using (RegistryKey mountKey = rkey.OpenSubKey(subKeyname, true)) mountKey.DeleteValue("_LabelFromReg", false);
                        }
                    }
                }
            }
            rkey.Close();
        }

        /// <summary>
        /// Removes the MountPoints2 subkeys whose name decodes to the mapping's AuthCheckUrl for
        /// the given drive letter, using the same https-only, case-sensitive match as DeleteLabel.
        /// </summary>
        public static bool  DeleteNode(string driveLetter)
        {
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (rkey == null)
            {
                return false;
            }
            string[] subKeyNames = rkey.GetSubKeyNames();
            // test all drives from the MappingDataList
            foreach (MappingDataGeneric mappingData in MappingDataList.AllMappings)
            {
                if (mappingData.driveLetter == driveLetter)
                {
                    // test key names in registry
                    foreach (string subKeyname in subKeyNames)
                    {
                        string compareKeyname = "https:" + subKeyname.Replace("#", "/").Replace("@SSL/DavWWWRoot", "");
                        string compareKeyname2 = "https:" + subKeyname.Replace("#", "/").Replace("@SSL", "");
                        string compareSpUrl = mappingData.AuthCheckUrl.ToString();
                        if (compareSpUrl == compareKeyname
                          || compareSpUrl == compareKeyname2
                          || compareSpUrl == compareKeyname + "/"
                          || compareSpUrl == compareKeyname2 + "/"
                          )
                        {
                            // DeleteSubKey with false does not raise an error when the subkey is
                            // already gone. It removes only a subkey that has no child subkeys.
                            rkey.DeleteSubKey(subKeyname, false);
                        }
                    }
                }
            }
            rkey.Close();
            // Returns true whenever MountPoints2 could be opened, whether or not any subkey
            // matched or was deleted.
            return true;
        }

        /// <summary>
        /// Same as DeleteNode, but selects mappings by driveLabel instead of driveLetter, so every
        /// mapping that shares the label has its matching subkeys removed.
        /// </summary>
        public static bool DeleteNodebyLabel(string driveLabel)
        {
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (rkey == null)
            {
                return false;
            }
            string[] subKeyNames = rkey.GetSubKeyNames();
            // test all drives from the MappingDataList
            foreach (MappingDataGeneric mappingData in MappingDataList.AllMappings)
            {
                // Labels are compared with ==, which is exact and case-sensitive.
                if (mappingData.driveLabel == driveLabel)
                {
                        // test key names in registry
                        foreach (string subKeyname in subKeyNames)
                        {
                            string compareKeyname = "https:" + subKeyname.Replace("#", "/").Replace("@SSL/DavWWWRoot", "");
                            string compareKeyname2 = "https:" + subKeyname.Replace("#", "/").Replace("@SSL", "");
                            string compareSpUrl = mappingData.AuthCheckUrl.ToString();
                if (compareSpUrl == compareKeyname
                              || compareSpUrl == compareKeyname2
                              || compareSpUrl == compareKeyname + "/"
                              || compareSpUrl == compareKeyname2 + "/"
                              )
                    {
                        rkey.DeleteSubKey(subKeyname, false);
                    }
                }
            }
            }
            rkey.Close();
            // As in DeleteNode, true only means the parent key existed.
            return true;
        }
    }
}
