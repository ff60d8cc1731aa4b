/*
 * Detects installed Word, Excel and PowerPoint through the local-machine registry and decides for
 * each whether the custom co-authoring add-in should be used. It then installs or removes that
 * add-in, and related Office trust settings, in the current user's registry. The constructor fills
 * the static officeApps list by scanning the 64-bit view and then the 32-bit view.
 * AddSafeLocations, RemoveSafeLocations, RegisterCOMApps and UnRegisterCOMApps all iterate that
 * list, so construction must come first. Registration copies binaries into
 * GeneralSettings.CoAuthBinaries and writes COM and add-in keys, and unregistration deletes both.
 */
using Logger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;


namespace FENDAVIO.Helper
{
    using AssemblyDetails = LANLALOR.CDM.Models.AssemblyDetails;
    using AppName = LANLALOR.CDM.Models.AppName;
    using BinaryType = LANLALOR.CDM.Models.BinaryType;
    using ComDetails = LANLALOR.CDM.Models.ComDetails;
    using GeneralSettings = LANLALOR.CDM.Models.GeneralSettings;
    using MappingDataGeneric = LANLALOR.CDM.Models.MappingDataGeneric;
    using MappingDataList = LANLALOR.CDM.Models.MappingDataList;
    using MasterSettings = LANLALOR.CDM.Models.MasterSettings;
    using OfficeAppsComDetail = LANLALOR.CDM.Models.OfficeAppsComDetail;

    /// <summary>
    /// The only per-instance state is CoAuthIsEnforced. The detected apps and COM details are
    /// static, so every instance shares them and they persist between constructions.
    /// </summary>
    public class CoAuth
    {
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);
        /// <summary>
        /// COM identity for the Word add-in: the app, a CLSID held as upper-case GUID text without
        /// braces (RegisterCom adds the braces), two names, and the binaries that CopyMainAssembly
        /// copies. CoAuthSetup later sets its Version from the installed winword.exe.
        /// </summary>
        private static ComDetails msWordComDetails = new ComDetails(
           AppName.Word,
           new Guid("7ce90a1c-19fd-4a93-a9fb-2423dd7eea5d").ToString().ToUpper(),
           "CDMOfficeComMSWord",
           "MSWord",
           new List<string>() { "CDMOfficeComMSWord.dll", "WordApi.dll" });
        /// <summary>
        /// Same shape as the Word details, for Excel; CoAuthSetup sets its Version from excel.exe.
        /// </summary>
        private static ComDetails msExcelComDetails = new ComDetails(
           AppName.Excel,
           new Guid("7ce90a1c-19fd-4a93-a9fb-2423dd7eea5e").ToString().ToUpper(),
           "CDMOfficeComMSExcel",
           "MSExcel",
           new List<string>() { "CDMOfficeComMSExcel.dll", "ExcelApi.dll" });
        /// <summary>
        /// Same shape as the Word details, for PowerPoint; CoAuthSetup sets its Version from
        /// powerpnt.exe.
        /// </summary>
        private static ComDetails msPowerPointComDetails = new ComDetails(
           AppName.PowerPoint,
           new Guid("7ce90a1c-19fd-4a93-a9fb-2423dd7eea5f").ToString().ToUpper(),
           "CDMOfficeComMSPowerPoint",
           "MSPowerPoint",
           new List<string>() { "CDMOfficeComMSPowerPoint.dll", "PowerPointApi.dll" });
        /// <summary>
        /// Filled by CoAuthSetup with at most one entry per AppName, because an Any check guards
        /// each add. Because the list is static, a second construction adds nothing for apps that
        /// are already present.
        /// </summary>
        private static readonly List<OfficeAppsComDetail> officeApps = new List<OfficeAppsComDetail>();
        /// <summary>
        /// Base for Trusted Location key numbers. GetDriveNumber adds the drive letter's alphabet
        /// position, so drive A maps to 1671 and Z to 1696.
        /// </summary>
        private const int LocationStart = 1670;

        /// <summary>
        /// Set by the constructor when at least one entry in officeApps reports UseWithCoAuth.
        /// </summary>
        public bool CoAuthIsEnforced = false;

        /// <summary>
        /// Uses the passed logger for its own messages, while the helpers below log through the
        /// static field. The 64-bit view is scanned first, so an app found in both views keeps its
        /// 64-bit entry and the 32-bit scan skips it.
        /// </summary>
        public CoAuth(EventLogger log)
        {
            log.Entry(
                33333,
                EventLogEntryType.Information,
                true,
                "Checking registry for Office versions");

            // Any exception from the scans, such as a missing executable in GetBinaryType or a
            // version string without a dot in GetOfficeBathPath, lands in the catch below. Apps
            // not yet scanned are then left out, and CoAuthIsEnforced stays false because the
            // check below is never reached.
            try
            {
                // Registry64 sees the native 64-bit HKLM keys and Registry32 sees the redirected
                // 32-bit keys, so the two scans together cover Office of either architecture.
                var x64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                log.Entry(
                    22222,
                    EventLogEntryType.Information,
                    true,
                    "Attempting to register coauth COM using x64 registry");
                CoAuthSetup(x64View, false);

                var x86View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                log.Entry(
                    22222,
                    EventLogEntryType.Information,
                    true,
                    "Attempting to register coauth COM using x86 registry");
                CoAuthSetup(x86View, false);

                if (officeApps.Any(x => x.UseWithCoAuth))
                    CoAuthIsEnforced = true;

                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"Determined if we should enable custom CoAuth: {CoAuthIsEnforced}");
            }
            catch (Exception ex)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Error,
                    true,
                    $"Unable to build collection due to {ex.Message}");
            }
        }

        /// <summary>
        /// Writes trusted-location settings for every detected app into both the 64-bit and 32-bit
        /// views of HKEY_CURRENT_USER. With an empty officeApps nothing is written.
        /// </summary>
        public void AddSafeLocations()
        {
            foreach (var app in officeApps)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"Adding Trusted Location for {app.AppName}");

                var x64View = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                AddSafeLocation(app.AppName, x64View);
                var x86View = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                AddSafeLocation(app.AppName, x86View);
            }
        }

        /// <summary>
        /// Mirrors AddSafeLocations, removing the same per-drive keys from both current-user views
        /// for every detected app.
        /// </summary>
        public void RemoveSafeLocations()
        {
            foreach (var app in officeApps)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"Removing Trusted Location for {app.AppName}");

                var x64View = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RemoveSafeLocation(app.AppName, x64View);
                var x86View = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                RemoveSafeLocation(app.AppName, x86View);
            }
        }

        /// <summary>
        /// Copies the shared dependencies once, then registers each app in list order. The first
        /// app that fails ends the loop with false, and apps registered before it stay registered.
        /// With no detected apps it logs and returns true without copying anything.
        /// </summary>
        public bool RegisterCOMApps()
        {

            // Source binaries are read from a CoAuthAddIn folder next to the running assembly; for
            // example, C:\App\Service.exe gives C:\App\CoAuthAddIn.
            var binaryLocation = new DirectoryInfo(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + @"\CoAuthAddIn");
            log.Entry(
                33333,
                EventLogEntryType.Information,
                true,
                $"Copying COM binaries for CoAuth enablement from {binaryLocation}");

            if (officeApps.Any())
            {
                // Created before copying; CreateDirectory does nothing if the folder already
                // exists.
                Directory.CreateDirectory(GeneralSettings.CoAuthBinaries);

                List<FileInfo> filesToCopy = new List<FileInfo>();
                filesToCopy.Add(new FileInfo(Path.Combine(binaryLocation.FullName, "NetOffice.dll")));
                filesToCopy.Add(new FileInfo(Path.Combine(binaryLocation.FullName, "Newtonsoft.Json.dll")));
                filesToCopy.Add(new FileInfo(Path.Combine(binaryLocation.FullName, "OfficeApi.dll")));
                filesToCopy.Add(new FileInfo(Path.Combine(binaryLocation.FullName, "stdole.dll")));
                filesToCopy.Add(new FileInfo(Path.Combine(binaryLocation.FullName, "CDMOfficeComShared.dll")));
                filesToCopy.Add(new FileInfo(Path.Combine(binaryLocation.FullName, "LANLALOR.CDM.Models.dll")));

                // Each copy overwrites an existing file, and a failed copy only logs, so one
                // missing dependency does not stop registration.
                foreach (var file in filesToCopy)
                {
                    try
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            "Copying file " + file.Name);
                        File.Copy(file.FullName, Path.Combine(GeneralSettings.CoAuthBinaries, file.Name), true);
                    }
                    catch (Exception)
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Error,
                            true,
                            $"Unable to copy {file.FullName} to {GeneralSettings.CoAuthBinaries}, this may stop coauth working");
                    }
                }
            }
            else
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"There are no office apps for us to register any COM registrations for");
            }

            // Each app's own binaries are copied from the same source folder inside RegisterCOM,
            // through CopyMainAssembly.
            foreach (var app in officeApps)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"Registering CoAuth COM for {app.AppName}");
                if (!RegisterCOM(app, binaryLocation))
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Removes registrations in list order and returns false on the first failure, in which
        /// case the binaries folder is kept. A failed folder delete, for example because a file is
        /// still in use, only logs a warning and still returns true.
        /// </summary>
        public bool UnRegisterCOMApps()
        {
            foreach (var app in officeApps)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"UnRegistering CoAuth COM for {app.AppName}");
                if (!UnRegisterCOM(app))
                {
                    return false;
                }
            }

            try
            {
                // The recursive delete removes the shared binaries and the per-app binaries
                // together.
                Directory.Delete(GeneralSettings.CoAuthBinaries, true);
            }
            catch (Exception)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Warning,
                    true,
                    $"Unable to delete the coauth binaries from {GeneralSettings.CoAuthBinaries}");
            }

            return true;
        }

        #region "Private Methods"

        #region "Coauth"

        /// <summary>
        /// Reads Office policy values from HKEY_CURRENT_USER in the given view under the version
        /// key; for example, version "16.0" reads
        /// SOFTWARE\Policies\Microsoft\Office\16.0\Word\Coauthoring. A missing policy key or value
        /// counts as enabled. Excel is always treated as enabled, and any other app as disabled.
        /// </summary>
        private bool IsCoauthEnabled(AppName appName, RegistryView view, string version)
        {

            log.Entry(
                22222,
                EventLogEntryType.Information,
                true,
                $"Checking if CoAuth is enabled by adminstrator {appName}");


            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view);

            switch (appName)
            {
                case AppName.Word:
                    var word = baseKey.OpenSubKey($"SOFTWARE\\Policies\\Microsoft\\Office\\{version}\\Word\\Coauthoring");
                    if (word != null)
                    {
                        // The values must be DWORDs, because the (int) cast throws
                        // InvalidCastException for any other registry type. Word needs both values
                        // at 0, so disablecoauthoring=0 with disablerealtimecoauth=1 returns
                        // false.
                        var disableCoauthoring = (int)word.GetValue("disablecoauthoring", 0);
                        var disableRealtimeCoauth = (int)word.GetValue("disablerealtimecoauth", 0);
                        return (disableCoauthoring == 0) && (disableRealtimeCoauth == 0);
                    }

                    return true;
                case AppName.Excel:
                    return true;
                case AppName.PowerPoint:
                    var powerpoint = baseKey.OpenSubKey($"SOFTWARE\\Policies\\Microsoft\\Office\\{version}\\Powerpoint\\Coauthoring");
                    if (powerpoint != null)
                    {
                        // PowerPoint checks only disablecoauthoring; a value of 1 returns false.
                        var disableCoauthoring = (int)powerpoint.GetValue("disablecoauthoring", 0);
                        return (disableCoauthoring == 0);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the PE header of an executable to tell 32-bit from 64-bit. It returns null for a
        /// file too short to hold the fields, for a wrong signature, or for any other machine type.
        /// A missing or locked file throws from the FileStream constructor instead of returning
        /// null.
        /// </summary>
        private BinaryType? GetBinaryType(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // In the PE format, offset 0x3c of the DOS header holds the 32-bit file offset of
                // the PE header.
                stream.Seek(0x3c, SeekOrigin.Begin);
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Each bounds check stops BinaryReader from throwing EndOfStreamException on a
                    // truncated file. A negative header offset still makes Seek throw.
                    if (stream.Position + 4 > stream.Length)
                    {
                        return null;
                    }
                    int headerOffset = reader.ReadInt32();
                    stream.Seek(headerOffset, SeekOrigin.Begin);
                    if (stream.Position + 4 > stream.Length)
                    {
                        return null;
                    }
                    uint signature = reader.ReadUInt32();
                    if (signature != 0x00004550)
                    {
                        // not a valid signature
                        return null;
                    }
                    if (stream.Position + 2 > stream.Length)
                    {
                        return null;
                    }

                    // The machine field follows the signature directly; the switch maps its two
                    // handled values to the BinaryType enum.
                    ushort machine = reader.ReadUInt16();
                    switch (machine)
                    {
                        case 0x014c:
                            return BinaryType.SCS_32BIT_BINARY;
                        case 0x8664:
                            return BinaryType.SCS_64BIT_BINARY;
                        default:
                            return null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same steps for Word, Excel and PowerPoint in turn. It locates the executable,
        /// skips the app if it is already listed, works out whether the custom add-in should be
        /// used, and adds the app with its architecture. An app whose path is not found, or whose
        /// architecture cannot be read, is not added, so later registration and trusted-location
        /// steps ignore it.
        /// </summary>
        private void CoAuthSetup(RegistryKey baseKey, bool versionOnly = false)
        {
            string wordPath = GetOfficeBathPath(baseKey, "winword.exe");
            if (!string.IsNullOrEmpty(wordPath))
            {
                if (!officeApps.Any(x => x.AppName == AppName.Word))
                {
                    // The version out-parameter is null when it could not be read.
                    // VersionForCoAuth returns true only with a non-null version, so the policy
                    // check below, which reads Major and Minor, never sees null.
                    bool verGood = VersionForCoAuth(wordPath, out Version version);
                    msWordComDetails.Version = version;

                    // Without the EnableCustomCoAuth master option, the app is always added with
                    // verGood false. The warning is logged only when the installed build falls
                    // inside the range that VersionForCoAuth accepts.
                    if (!FlagsHelper.IsSet(MasterSettings.EnableCustomCoAuth, GeneralSettings.MasterOptions))
                    {
                        if (verGood)
                            log.Entry(
                                22222,
                                EventLogEntryType.Warning,
                                false,
                                $"The version of MS Word installed does not support coAuth and you may experience issues. Recommend to moving to Office version 2307 or above");

                        verGood = false;
                    }
                    else
                    {
                        // With the option set, a build in range must also pass the policy check,
                        // which uses Major.Minor; for example, 16.0.16529.20100 gives "16.0". The
                        // check always reads the 64-bit current-user view, whichever baseKey is
                        // being scanned.
                        if (verGood)
                            verGood = IsCoauthEnabled(AppName.Word, RegistryView.Registry64, $"{msWordComDetails.Version.Major}.{msWordComDetails.Version.Minor}");

                        if (!verGood)
                        {
                            log.Entry(
                                22222,
                                EventLogEntryType.Information,
                                true,
                                $"Administrator has forbidden the use of CoAuth on Word");
                        }
                    }

                    // The architecture comes from the executable's own PE header, independent of
                    // the registry view being scanned.
                    var wordArch = GetBinaryType(wordPath);
                    if (!wordArch.HasValue)
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            $"Unable to get the architecture for Word");
                    }
                    else
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            $"Adding Word to the list of enabled office apps");
                        // The Is64 flag chosen here later decides whether RegisterCom writes the
                        // CLSID under Classes or under Classes\Wow6432Node.
                        officeApps.Add(new OfficeAppsComDetail(AppName.Word, msWordComDetails, wordArch == BinaryType.SCS_64BIT_BINARY, verGood));
                    }
                }
            }

            // Same sequence as for Word, applied to excel.exe.
            string excelPath = GetOfficeBathPath(baseKey, "excel.exe");
            if (!string.IsNullOrEmpty(excelPath))
            {
                if (!officeApps.Any(x => x.AppName == AppName.Excel))
                {
                    bool verGood = VersionForCoAuth(excelPath, out Version version);
                    msExcelComDetails.Version = version;

                    if (!FlagsHelper.IsSet(MasterSettings.EnableCustomCoAuth, GeneralSettings.MasterOptions))
                    {
                        if (verGood)
                            log.Entry(
                                22222,
                                EventLogEntryType.Warning,
                                false,
                                $"The version of MS Excel installed does not support coAuth and you may experience issues. Recommend to moving to Office version 2307 or above");

                        verGood = false;
                    }
                    else
                    {
                        if (verGood)
                            verGood = IsCoauthEnabled(AppName.Excel, RegistryView.Registry64, $"{msExcelComDetails.Version.Major}.{msExcelComDetails.Version.Minor}");

                        if (!verGood)
                        {
                            log.Entry(
                                22222,
                                EventLogEntryType.Information,
                                true,
                                $"Administrator has forbidden the use of CoAuth on Excel");
                        }
                    }

                    var excelArch = GetBinaryType(excelPath);
                    if (!excelArch.HasValue)
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            $"Unable to get the architecture for Excel");
                    }
                    else
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            $"Adding Excel to the list of enabled office apps");
                        officeApps.Add(new OfficeAppsComDetail(AppName.Excel, msExcelComDetails, excelArch == BinaryType.SCS_64BIT_BINARY, verGood));
                    }
                }
            }

            // Same sequence as for Word, applied to powerpnt.exe.
            string pptPath = GetOfficeBathPath(baseKey, "powerpnt.exe");
            if (!string.IsNullOrEmpty(pptPath))
            {
                if (!officeApps.Any(x => x.AppName == AppName.PowerPoint))
                {
                    bool verGood = VersionForCoAuth(pptPath, out Version version);
                    msPowerPointComDetails.Version = version;

                    if (!FlagsHelper.IsSet(MasterSettings.EnableCustomCoAuth, GeneralSettings.MasterOptions))
                    {
                        if (verGood)
                            log.Entry(
                                22222,
                                EventLogEntryType.Warning,
                                false,
                                $"The version of MS Powerpoint installed does not support coAuth and you may experience issues. Recommend to moving to Office version 2307 or above");

                        verGood = false;
                    }
                    else
                    {
                        if (verGood)
                            verGood = IsCoauthEnabled(AppName.PowerPoint, RegistryView.Registry64, $"{msPowerPointComDetails.Version.Major}.{msPowerPointComDetails.Version.Minor}");

                        if (!verGood)
                        {
                            log.Entry(
                                22222,
                                EventLogEntryType.Information,
                                true,
                                $"Administrator has forbidden the use of CoAuth on PowerPoint");
                        }
                    }

                    var pptArch = GetBinaryType(pptPath);
                    if (!pptArch.HasValue)
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            $"Unable to get the archicture for PowerPoint");
                    }
                    else
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Information,
                            true,
                            $"Adding PowerPoint to the list of enabled office apps");
                        officeApps.Add(new OfficeAppsComDetail(AppName.PowerPoint, msPowerPointComDetails, pptArch == BinaryType.SCS_64BIT_BINARY, verGood));
                    }
                }
            }
        }

        /// <summary>
        /// Finds an Office executable path from the App Paths default value or, failing that,
        /// builds it from the Click-to-Run configuration. It returns null or empty when neither
        /// source gives a path, and callers treat that as not installed.
        /// </summary>
        private static string GetOfficeBathPath(RegistryKey baseKey, string exeName)
        {
            RegistryKey appPath;

            // Get the standard app install path
            string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
            appPath = baseKey.OpenSubKey(regPath + exeName);
            // appPath is null when the key is missing, so the ?. leaves exePath null instead of
            // throwing.
            string exePath = (string)appPath?.GetValue("");

            if (string.IsNullOrEmpty(exePath))
            {
                // try Click to run
                regPath = @"SOFTWARE\Microsoft\Office\ClickToRun\Configuration";
                appPath = baseKey.OpenSubKey(regPath);

                string c2rPath = (string)appPath?.GetValue("InstallationPath");
                string version = (string)appPath?.GetValue("VersionToReport");
                if (!string.IsNullOrEmpty(version))
                {
                    // Keeps only the major part; for example, "16.0.17029.20068" becomes "16". A
                    // value without a dot makes IndexOf return -1 and Substring throw
                    // ArgumentOutOfRangeException, which propagates to the constructor's catch.
                    int index = version.IndexOf('.');
                    version = version.Substring(0, index);
                }

                if (!string.IsNullOrEmpty(c2rPath))
                {
                    // Trim removes backslashes at both ends. For example, C:\Program
                    // Files\Microsoft Office\ with version 16 gives C:\Program Files\Microsoft
                    // Office\Root\Office16\WINWORD.EXE. If VersionToReport was missing, the folder
                    // name is just Office.
                    exePath = c2rPath.Trim('\\') + @"\Root\Office" + version + @"\" + exeName.ToUpper();
                }
            }

            if (string.IsNullOrEmpty(exePath))
            {
                log.Entry(
                    22222,
                    EventLogEntryType.Warning,
                    true,
                    $"Unable to locate the binary path for {exeName} from the registry");
            }
            else
            {
                log.Entry(
                    22222,
                    EventLogEntryType.Information,
                    true,
                    $"Binary path located for {exeName} at {exePath}");
            }

            return exePath;
        }
        /// <summary>
        /// Returns true only when the executable's file version lies strictly inside the range
        /// checked below. Any failure while reading the version is logged and gives false with a
        /// null version.
        /// </summary>
        private bool VersionForCoAuth(string exePath, out Version version)
        {
            try
            {
                version = GetOfficeVersion(exePath);

                if (version == null)
                    return false;
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"Currently installed office version: {version}");

                // Version compares major, minor, build and revision in order, and both bounds are
                // exclusive. So 16.0.16529.20010 and 16.0.16626.20078 themselves give false, while
                // 16.0.16600.20000 gives true.
                if (version > new Version("16.0.16529.20010") && version < new Version("16.0.16626.20078"))
                {
                    log.Entry(
                        33333,
                        EventLogEntryType.Information,
                        true,
                        "Currently installed office version dictates native CoAtuh issues");
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Error,
                    true,
                    $"Unable to get the currently installed office version with exception: {ex}");

                version = null;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Copies an app's own binaries into GeneralSettings.CoAuthBinaries and reports the main
        /// assembly's file version and its copied path. Only a file whose name starts with
        /// mainAssembly, compared without case, sets these. A failed copy of that file therefore
        /// leaves version null, and RegisterCOM then stops.
        /// </summary>
        private AssemblyDetails CopyMainAssembly(string mainAssembly, List<string> files, DirectoryInfo location)
        {
            Version version = null;
            string assemblyLocation = null;
            string assemblyPublicToken = null;

            foreach (string file in files)
            {
                try
                {
                    log.Entry(
                        33333,
                        EventLogEntryType.Information,
                        true,
                        $"Copying the binary for coAuth: {file}");
                    var newFile = Path.Combine(GeneralSettings.CoAuthBinaries, file);

                    try
                    {
                        File.Copy(Path.Combine(location.FullName, file), newFile, true);
                        // If more than one listed file starts with mainAssembly, the last one
                        // copied supplies the version and path.
                        if (file.StartsWith(mainAssembly, StringComparison.OrdinalIgnoreCase))
                        {
                            version = GetOfficeVersion(Path.Combine(location.FullName, file));
                            assemblyLocation = newFile;
                        }
                    }
                    catch (Exception)
                    {
                        log.Entry(
                            33333,
                            EventLogEntryType.Error,
                            true,
                            $"Unable to copy binary {file} to {newFile}");
                    }
                }
                catch (Exception)
                {
                    // Reached only by exceptions outside the inner try, such as Path.Combine
                    // rejecting invalid characters. It abandons the remaining files and returns
                    // null, which RegisterCOM reports as a missing version.
                    log.Entry(
                        33333,
                        EventLogEntryType.Error,
                        true,
                        $"Unable to get the main assembly version and location");
                    return null;
                }
            }

            return new AssemblyDetails(version, assemblyLocation, assemblyPublicToken);
        }

        /// <summary>
        /// FileVersion must parse as a Version, for example "16.0.16529.20100". A null or
        /// non-numeric string throws, and callers catch it.
        /// </summary>
        private Version GetOfficeVersion(string exePath)
        {
            var fileInfo = FileVersionInfo.GetVersionInfo(exePath);
            return new Version(fileInfo.FileVersion);
        }

        /// <summary>
        /// Copies the app's binaries, then writes its registry entries. Returns false when the main
        /// assembly's version or path is missing, or when RegisterCom throws, for example on a
        /// registry access error.
        /// </summary>
        private bool RegisterCOM(OfficeAppsComDetail app, DirectoryInfo binaryLocation)
        {
            var assemblyDetails = CopyMainAssembly(app.ComDetail.AssemblyName, app.ComDetail.Binaries, binaryLocation);
            if (assemblyDetails?.Version == null)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Error,
                    true,
                    $"Unable to get the version for the main assembly");
                return false;
            }

            if (assemblyDetails?.AssemblyLocation == null)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Error,
                    true,
                    $"Unable to get the location for the main assembly");
                return false;
            }

            try
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Information,
                    true,
                    $"CoAuth main assemable for {app.AppName} is version: {assemblyDetails.Version} with token:{assemblyDetails.AssemblyPublicToken}");
                RegisterCom(app.ComDetail, assemblyDetails, app.Is64);
            }
            catch (Exception ex)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Error,
                    true,
                    $"Unable to load comDetail for {app.AppName} because {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when UnRegisterCom throws; absent keys are not an error there.
        /// </summary>
        private bool UnRegisterCOM(OfficeAppsComDetail app)
        {
            try
            {
                UnRegisterCom(app.ComDetail, app.Is64);
            }
            catch (Exception ex)
            {
                log.Entry(
                    33333,
                    EventLogEntryType.Warning,
                    true,
                    $"Unable to load comDetail for {app.AppName} because {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a per-user COM registration for a .NET class plus an Office add-in entry, all
        /// under HKEY_CURRENT_USER in the 64-bit view. Every step uses ?., so a missing parent key,
        /// such as Classes\Wow6432Node\CLSID or the Office app key, silently skips the writes that
        /// depend on it instead of throwing.
        /// </summary>
        public void RegisterCom(ComDetails comDetail, AssemblyDetails assembly, bool is64)
        {
            // The literal text null goes into the assembly display name when no public key token
            // is known.
            var token = assembly?.AssemblyPublicToken ?? "null";
            var classesKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\Classes", true);

            // Class Key
            var progIdKey = classesKey?.CreateSubKey($"{comDetail?.AssemblyName}.{comDetail?.ClassName}", true);
            // AssemblyName.ClassName serves as the ProgID key name and its default value, and the
            // same string is reused as the CLSID default, ProgId, Class and add-in key name.
            // UnRegisterCom builds the same string, so all of these must stay in step.
            progIdKey?.SetValue("", $"{comDetail?.AssemblyName}.{comDetail?.ClassName}");

            // Class Key CLSID
            var progIdClsidKey = progIdKey?.CreateSubKey($"CLSID");
            // The CLSID is written with braces around the stored GUID text.
            progIdClsidKey?.SetValue("", $"{{{comDetail?.ComGuid}}}");

            // CLSID Key
            var clsidClassesKey = is64
                ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\Classes", true)
                : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node", true);

            // This uses OpenSubKey rather than CreateSubKey, so if CLSID does not exist under the
            // chosen Classes key, nothing below it is written.
            var clsidKey = clsidClassesKey?.OpenSubKey("CLSID", true);
            var classIdKey = clsidKey?.CreateSubKey($"{{{comDetail?.ComGuid}}}");
            classIdKey?.SetValue("", $"{comDetail?.AssemblyName}.{comDetail?.ClassName}");

            // CLSID/InprocServer32
            var inprocServerKey = classIdKey?.CreateSubKey($"InprocServer32", true);
            // mscoree.dll is the .NET runtime shim, so COM loads the managed class named by Class
            // and Assembly instead of a native DLL.
            inprocServerKey?.SetValue("", "mscoree.dll");
            inprocServerKey?.SetValue("ThreadingModel", "Both");
            inprocServerKey?.SetValue("Class", $"{comDetail?.AssemblyName}.{comDetail?.ClassName}");
            // The version here is the main assembly's file version from CopyMainAssembly, for
            // example Version=1.2.3.4. The same text names the version subkey below.
            inprocServerKey?.SetValue("Assembly", $"{comDetail?.AssemblyName}, Version={assembly?.Version}, Culture=neutral, PublicKeyToken={token}");
            inprocServerKey?.SetValue("RuntimeVersion", "v4.0.30319");

            var inprocVersionKey = inprocServerKey?.CreateSubKey($"{assembly?.Version}", true);
            inprocVersionKey?.SetValue("Class", $"{comDetail?.AssemblyName}.{comDetail?.ClassName}");
            inprocVersionKey?.SetValue("Assembly", $"{comDetail?.AssemblyName}, Version={assembly?.Version}, Culture=neutral, PublicKeyToken={token}");
            inprocVersionKey?.SetValue("CodeBase", $"file:///{assembly?.AssemblyLocation?.Replace(@"\", "/")}");
            inprocVersionKey?.SetValue("RuntimeVersion", "v4.0.30319");

            // CLSID/ProgId
            var classProgIdKey = classIdKey?.CreateSubKey($"ProgId", true);
            classProgIdKey?.SetValue("", $"{comDetail?.AssemblyName}.{comDetail?.ClassName}");

            // CLSID/Imp Categories 
            var categoriesKey = classIdKey?.CreateSubKey($"Implemented Categories");
            categoriesKey?.CreateSubKey($@"{{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}}");


            // Addin Key
            var softwareKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\", true);
            // Software\Microsoft\Office\<AppName> must already exist; only Addins and the keys
            // below it are created.
            var officeAppKey = softwareKey?.OpenSubKey($@"Microsoft")?.OpenSubKey("Office")?.OpenSubKey($@"{comDetail?.AppName}", true);

            var addinsKey = officeAppKey?.CreateSubKey($@"Addins", true);

            var addinKey = addinsKey?.CreateSubKey($@"{comDetail?.AssemblyName}.{comDetail?.ClassName}", true);
            addinKey?.SetValue("Description", $@"Cloud Drive Mapper COM Add-In for MS {comDetail?.AppName}");
            addinKey?.SetValue("FriendlyName", @"Cloud Drive Mapper");
            // LoadBehavior 3 asks Office to load the add-in at startup.
            addinKey?.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Deletes the three trees that RegisterCom writes, choosing the CLSID location by the same
        /// is64 flag. Passing false to DeleteSubKeyTree ignores missing keys, so running it twice,
        /// or after a partial registration, does not throw for absent keys. Addins is opened
        /// writable because deleting its subkey requires that.
        /// </summary>
        private void UnRegisterCom(ComDetails comDetail, bool is64)
        {
            var classesKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\Classes", true);
            classesKey?.DeleteSubKeyTree(comDetail?.AssemblyName + "." + comDetail?.ClassName, false);

            var clsidClassesKey = is64
                ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\Classes", true)
                : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node", true);

            var clsidKey = clsidClassesKey?.OpenSubKey("CLSID", true);
            clsidKey?.DeleteSubKeyTree($"{{{comDetail?.ComGuid}}}", false);

            var softwareKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)?.OpenSubKey(@"SOFTWARE\", true);
            var addinsKey = softwareKey?.OpenSubKey($@"Microsoft")?.OpenSubKey("Office")?.OpenSubKey($@"{comDetail?.AppName}")?.OpenSubKey($@"Addins", true);
            addinsKey?.DeleteSubKeyTree(comDetail?.AssemblyName + "." + comDetail?.ClassName, false);
        }

        #endregion

        #region "Safe Locations"

        /// <summary>
        /// For each successfully mapped drive, creates Trusted Locations\Location&lt;n&gt; under
        /// Office 16.0 for the app, with Path set to the drive root and AllowSubFolders set to 1.
        /// For example, drive M gives Location1683 with Path M:\. It then sets
        /// AllowNetworkLocations and DisableInternetFilesInPV.
        /// </summary>
        private void AddSafeLocation(AppName appName, RegistryKey baseKey)
        {
            var verGood = true;

            foreach (var mapping in MappingDataList.AllMappings)
            {
                if (!mapping.successfullyMapped)
                    continue;

                // GetDriveNumber is called outside the try, so an empty driveLetter string throws
                // out of this method and out of AddSafeLocations.
                var location = GetDriveNumber(mapping, out char driveLetter);

                try
                {
                    // If Trusted Locations does not exist, OpenSubKey returns null and
                    // CreateSubKey throws, and the empty catch skips that drive silently.
                    var reg = baseKey.OpenSubKey($@"software\Microsoft\Office\16.0\{appName}\Security\Trusted Locations\", true);
                    var reg2 = reg.CreateSubKey($"Location{location}", true);
                    reg2.SetValue("Path", $"{driveLetter}:\\");
                    reg2.SetValue("AllowSubFolders", 1, RegistryValueKind.DWord);
                    verGood = true;
                }
                catch (Exception)
                {
                }
            }

            if (verGood)
            {
                try
                {
                    var reg = baseKey.OpenSubKey($@"software\Microsoft\Office\16.0\{appName}\Security\Trusted Locations\", true);
                    reg.SetValue($"AllowNetworkLocations", 1, RegistryValueKind.DWord);
                }
                catch (Exception)
                {
                }

                try
                {
                    // ProtectedView is opened with CreateSubKey, so it is made if absent, unlike
                    // Trusted Locations, which must already exist.
                    var reg = baseKey.CreateSubKey($@"software\Microsoft\Office\16.0\{appName}\Security\ProtectedView\", true);
                    reg.SetValue($"DisableInternetFilesInPV", 1, RegistryValueKind.DWord);
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Deletes the Location&lt;n&gt; key for each drive still marked successfullyMapped, using
        /// the same numbering as AddSafeLocation, then removes DisableInternetFilesInPV.
        /// AllowNetworkLocations stays in place. Missing keys or values are ignored.
        /// </summary>
        private void RemoveSafeLocation(AppName appName, RegistryKey baseKey)
        {
            foreach (var mapping in MappingDataList.AllMappings)
            {
                if (!mapping.successfullyMapped)
                    continue;

                int location = GetDriveNumber(mapping, out _);
                try
                {
                    var reg = baseKey.OpenSubKey($@"software\Microsoft\Office\16.0\{appName}\Security\Trusted Locations\", true);
                    reg.DeleteSubKey($"Location{location}", false);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                var reg = baseKey.OpenSubKey($@"software\Microsoft\Office\16.0\{appName}\Security\ProtectedView\", true);
                reg.DeleteValue($"DisableInternetFilesInPV", false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the first character of the mapping's drive letter: 'M' is 77, 77 - 64 = 13, and 13
        /// + 1670 gives 1683. The letter is not upper-cased, so 'm' gives 1715 instead.
        /// </summary>
        private static int GetDriveNumber(MappingDataGeneric mapping, out char driveLetter)
        {
            driveLetter = mapping.driveLetter[0];
            return driveLetter - 64 + LocationStart;
        }

        #endregion

        #endregion
    }
}
