/*
 * Turns raw drive-mapping lines into MappingDataGeneric records, keeps JSON site caches on disk,
 * and unmaps drives. ProcessMappings splits each raw line and hands the fields to DrivePrep.
 * DrivePrep chooses a drive type from markers in the URL, runs discovery only when the user is
 * authenticated and the mode is not Startup, adds a typed record to a MappingDataList list, and
 * places the generic record in MappingDataList.AllMappings through AddToMappingList. The static
 * fields hold state shared across calls: which converged types were seen, and whether the app-ID
 * warning bubble was already shown. The cache methods read a file that must match the current
 * username and assembly version, fall back to the cloud copy, and write results back with
 * SaveMyCacheLocal. UnMapDrives walks AllMappings and unmaps the entries flagged as successfully
 * mapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace FENDAVIO.Helper
{
    using LANLALOR.CDM.Models;
    using TelmeMex.Network;
    using Logger;
    using Microsoft.Win32;
    using System.DirectoryServices;
    using static CdmLogger.Log;
    using static FENDAVIO.Extensions.StringExtensions;
    using static FENDAVIO.Extensions.AssemblyAccessor;
    using System.Diagnostics;

    /// <summary>
    /// All members are static, so every caller shares the same flags, global endpoints and
    /// MappingDataList contents.
    /// </summary>
    class MappingHandler
    {
        /// <summary>
        /// Shared by most methods here; each entry is identified by a numeric event ID.
        /// </summary>
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);
        public static bool MapAllIsInProcess = false;
        public static bool DriveRebuildIsInProcess = false;
        public static List<SPSite> mySPSitesByName = new List<SPSite>();
        /// <summary>
        /// Set to true by DrivePrep when a [teamsites] line reaches its branch, even if that line
        /// later returns with ValidationIssue; no method here resets it.
        /// </summary>
        public static bool MSTeamConvergeEnabled = false;
        /// <summary>
        /// Set to true by the [shortcuts] branch of DrivePrep before discovery runs; no method here
        /// resets it.
        /// </summary>
        public static bool ShortcutConvergeEnabled = false;
        public static bool SPGroupConvergeEnabled = false;
        /// <summary>
        /// Set to true when a [sharepointsites] line is prepared as a site-converge drive.
        /// </summary>
        public static bool SPSitesConvergeEnabled = false;
        /// <summary>
        /// Set to true when a [fullconverge] line is prepared; the SharePoint branch sets either
        /// this flag or SPSitesConvergeEnabled, never both for one line.
        /// </summary>
        public static bool FullConvergeConvergeEnabled = false;
        /// <summary>
        /// Makes notifyOnAdvancedAppId show its bubble at most once per process, while the warning
        /// log entry is still written on every call.
        /// </summary>
        static bool AdvanceKeyPopupShown = false;

        /// <summary>
        /// The default CacheFirst mode is handed to DrivePrep for each line. Startup mode
        /// suppresses discovery, the typed-list additions and the final unmapping.
        /// </summary>
        internal static void ProcessMappings(CacheRetrieval cacheRetrieval = CacheRetrieval.CacheFirst)
        {
            try
            {
                // A null raw list ends the call with nothing prepared and nothing unmapped.
                if (UserDetails.RawMappedDrives == null) return;

                foreach (var RawMapping in UserDetails.RawMappedDrives)
                {
                    // When more than one raw line starts with the same first character (the drive
                    // letter, compared without case), a line ending in "CustomDrive" is skipped so
                    // the other line for that letter wins. For example, "Z[|]url1" and
                    // "Z[|]url2[|]L[|]CustomDrive" give only url1. An empty RawValue makes
                    // RawValue[0] throw, which lands in the catch below.
                    if (UserDetails.RawMappedDrives.Count(m => m.RawValue.StartsWith(RawMapping.RawValue[0].ToString(), StringComparison.InvariantCultureIgnoreCase)) > 1)
                    {
                        if (RawMapping.RawValue.EndsWith("CustomDrive", StringComparison.InvariantCultureIgnoreCase)) continue;
                    }
                    var rawDrive = Regex.Split(RawMapping.RawValue, @"\[\|\]");
                    DrivePrep(rawDrive, cacheRetrieval, RawMapping.LanlalorId);
                }

                // Outside Startup mode, the no-argument UnMapDrives call unmaps every AllMappings
                // entry flagged successfullyMapped whose drive root still exists.
                if (cacheRetrieval != CacheRetrieval.Startup) UnMapDrives();
            }
            catch (Exception ex)
            {
                // Any exception from the loop, including one from DrivePrep, is logged and the app
                // is stopped with an unmap notification. A new exception with no message is then
                // thrown, so the original message survives only in the log.
                log.Entry(34088, EventLogEntryType.Error, false, ex.Message);
                App.Stop(Language.Resource.stop_1045, NotificationTypes.Unmap, 15);
                throw new Exception();
            }

        }

        /// <summary>
        /// Builds one MappingDataGeneric from a split mapping line and stores it in
        /// MappingDataList.AllMappings, replacing any entry with the same lanlalorId. Field 0 is the
        /// drive letter, field 1 the URL and field 2 the optional label. Fields from index 3 on may
        /// carry option flags. A missing field 1 throws, because a null string cannot build a Uri.
        /// </summary>
        public static void DrivePrep(string[] rawDrive, CacheRetrieval cacheMode, Guid lanlalorId)
        {
            var driveLetter = rawDrive[0];
            // The URL is lowercased before any marker test, so "[MySite]" matches "[mysite]"
            // below. Names inside an [env:...] token are lowercased too; this is harmless because
            // Windows environment variable names ignore case.
            var driveUrl = new Uri(rawDrive[1]?.ToLowerInvariant());
            // With only two fields the label is null, because default for string is null.
            var _driveLabel = (rawDrive.Count() > 2) ? rawDrive[2] : default;
            bool _isCustomDrive = false;
            bool _createAsFolder = false;
            bool _addToQuickAccess = false;

            MappingDataGeneric mdg;

            if (rawDrive.Count() > 3)
            {
                CustomDriveCheck(rawDrive, ref _isCustomDrive);
                CreateAsFolderCheck(rawDrive, ref _createAsFolder);
                AddToQuickAccessCheck(rawDrive, ref _addToQuickAccess);
            }

            // Prep Mapping Line
            log.Entry(39243, EventLogEntryType.Information, true, $" {driveLetter}: {driveUrl}");

            // Ignore full mapping ran more than once - some scenarios where drivePrep ran twice.
            var mappedAlready = MappingDataList.AllMappings.Any(d => d.driveLetter.Equals(_driveLabel, StringComparison.InvariantCultureIgnoreCase) && d.driveStatus == DriveStatus.Online);
            // When the Any check finds an Online entry, DrivePrep returns at once and leaves
            // AllMappings and every typed list unchanged.
            if (mappedAlready)
            {
                log.Entry(39429, EventLogEntryType.Information, true);
                return;
            }

            // Process variables
            if (driveUrl.ToString().Contains("[env:"))
            {
                // The start index points one character past "[", so envVar is "env:name" without
                // the brackets. For ".../[env:username]/docs", envVar is "env:username" and
                // "username" is looked up. Only the first [env:] token is replaced.
                var start = driveUrl.ToString().IndexOf("[env:") + 1;
                var end = driveUrl.ToString().IndexOf(']', start);
                var envVar = driveUrl.ToString().Substring(start, end - start);

                // The lookup uses the User target, which reads the per-user stored environment, so
                // process-only or machine-level variables are not seen.
                var replacementValue = Environment.GetEnvironmentVariable(envVar.Split(':')[1], EnvironmentVariableTarget.User);
                // When the variable has no value, a warning is logged and the URL keeps its token,
                // so the branches below see the literal "[env:...]" text.
                if (string.IsNullOrEmpty(replacementValue)) log.Entry(39369, EventLogEntryType.Warning, false, $" {envVar}");
                else
                {
                    log.Entry(39370, EventLogEntryType.Information, true, $" {envVar}{" / "}{replacementValue}");
                    driveUrl = new Uri(driveUrl.ToString().Replace($"[{envVar}]", replacementValue));
                }
            }

            // If no branch matches, for example because every matching type is switched off by the
            // override options, mdg stays null and nothing is recorded.
            mdg = null;

            // Markers are tested in branch order, so a URL carrying two markers goes to the
            // earlier branch. With DoNotMapOneDrive set, [customprep] and [mysite] lines fall
            // through to the later tests and can end up in the static branch with the marker still
            // in their path.
            if (driveUrl.ToString().Contains("[customprep]") && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapOneDrive))
            {
                var mySite = new MappingDataSPStatic();
                var path = driveUrl.AbsolutePath.TrimEnd('/')?.ToLowerInvariant().Replace("/[customprep]", "");
                var _root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                mySite.driveUrl = new Uri($"{_root}{path?.TrimStart('/')}");
                mySite.lanlalorId = lanlalorId;
                // AzureEndpoints.SharePointEndpoint is one global value, so every line that sets
                // it overwrites the last. The login URL is the root authority plus
                // "/_forms/default.aspx" and the configured suffix.
                AzureEndpoints.SharePointEndpoint = new Uri($@"{_root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");
                mdg = new MappingDataGeneric
                {
                    lanlalorId = lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    driveRoot = _root,
                    isCustomDrive = _isCustomDrive,
                    driveType = DriveType.CustomPreperation,
                    AuthCheckUrl = mySite.driveUrl,
                    MSEnpoint = AzureEndpoints.SharePointEndpoint,
                    isConverged = false,
                    primaryWebUrl = mySite.driveUrl,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                // At Startup the status keeps its default. Otherwise the drive is marked Offline,
                // with no discovery done in this branch.
                if (cacheMode != CacheRetrieval.Startup) mdg.driveStatus = DriveStatus.Offline;

                if (MappingDataList.SPStatic == null) MappingDataList.SPStatic = new List<MappingDataSPStatic>();
            }
            else if (driveUrl.ToString().Contains("[mysite]") && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapOneDrive))
            {
                // MySite
                var myOD = new MappingDataOneDrive();
                // The pre-discovery URL is kept so it can be compared with the discovered one and
                // reused if discovery does not change it.
                var _driveUrl = driveUrl;

                // The remainder after the marker is later appended to the discovered URL. For
                // example, if AbsolutePath reads "/[mysite]/documents", path is "/documents".
                var path = driveUrl.AbsolutePath.TrimEnd('/')?.ToLowerInvariant().Replace("/[mysite]", "");
                var status = DriveStatus.Pending;
                // Without authentication no discovery runs, so the status stays Pending and
                // driveUrl keeps the marker form.
                if (UserDetails.IsAuthenticated)
                {
                    driveUrl = new Uri(OneDriveHandler.ODDiscovery(driveUrl).webUrl);
                    status = DriveStatus.Online;

                    // A discovered host different from the configured one, or a discovery result
                    // equal to the input URL, both mark ValidationIssue. Unlike the converged
                    // branches, this branch still records the drive with that status.
                    if (driveUrl.Host != _driveUrl.Host)
                    {
                        log.Entry(35595, EventLogEntryType.Error, false, $" {_driveUrl.Host}{" / "}{driveUrl.Host}");
                        status = DriveStatus.ValidationIssue;
                    }
                    else if (driveUrl == _driveUrl)
                    {
                        log.Entry(39608, EventLogEntryType.Warning, false, "");
                        status = DriveStatus.ValidationIssue;
                    }


                }
                var _root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                var _site = driveUrl.AbsolutePath.TrimEnd('/')?.ToLowerInvariant();
                if (!_driveUrl.Equals(driveUrl)) _site = _site + path;
                myOD.driveUrl = new Uri($"{_root}{_site.TrimStart('/')}");
                myOD.lanlalorId = lanlalorId;

                var myODRoot = _root;
                if (UserDetails.IsAuthenticated && cacheMode != CacheRetrieval.Startup)
                {
                    if (myOD.driveUrl?.Segments != null && myOD.driveUrl?.Segments.Count() > 3) myODRoot = new Uri($"{_root}{myOD.driveUrl.Segments[1]}{myOD.driveUrl.Segments[2]}");
                    else myODRoot = myOD.driveUrl;
                }

                // More than four segments count as a deep link. For example,
                // "/personal/u/documents/folder" has five.
                var isDeepLink = myOD.driveUrl?.Segments.Count() > 4;


                AzureEndpoints.OneDriveEndpoint = new Uri($@"{_root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");
                // isMaster is true only for this discovered drive; the external branch below sets
                // it to false.
                myOD.isMaster = true;

                mdg = new MappingDataGeneric
                {
                    lanlalorId = lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    driveRoot = _root,
                    AuthCheckUrl = myODRoot,
                    isCustomDrive = _isCustomDrive,
                    driveType = DriveType.MyOneDrive,
                    hasGraphAccess = true,
                    MSEnpoint = AzureEndpoints.OneDriveEndpoint,
                    isConverged = false,
                    driveStatus = status,
                    primaryWebUrl = myOD.driveUrl,
                    isDeepLink = isDeepLink,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                if (MappingDataList.OneDrive == null) MappingDataList.OneDrive = new List<MappingDataOneDrive>();
                // The list is always created, but the typed record is added only outside Startup.
                // The same pattern holds in every branch.
                if (cacheMode != CacheRetrieval.Startup) MappingDataList.OneDrive.Add(myOD);
            }
            else if (driveUrl.Segments.Count() > 1 && driveUrl.Segments[1].Trim('/').Equals("personal", StringComparison.InvariantCultureIgnoreCase) && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapExternalOD))
            {
                // OD
                var myOD = new MappingDataOneDrive();
                // This branch handles a URL whose first segment is "personal" and no marker. It
                // runs no discovery, is always recorded Online and has no Graph access.
                myOD.isMaster = false;
                var _root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                var _site = driveUrl.AbsolutePath.TrimEnd('/')?.ToLowerInvariant();
                myOD.driveUrl = new Uri($"{_root}{_site.TrimStart('/')}");
                myOD.lanlalorId = lanlalorId;

                var myODRoot = myOD.driveUrl;
                // Unlike the [mysite] branch, the two-segment root is applied whatever the
                // authentication state or cache mode.
                if (myOD.driveUrl?.Segments != null && myOD.driveUrl?.Segments.Count() > 3) myODRoot = new Uri($"{_root}{myOD.driveUrl.Segments[1]}{myOD.driveUrl.Segments[2]}");
                var isDeepLink = myOD.driveUrl?.Segments.Count() > 4;

                AzureEndpoints.OneDriveEndpoint = new Uri($@"{_root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");

                mdg = new MappingDataGeneric
                {
                    lanlalorId = myOD.lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    driveRoot = _root,
                    AuthCheckUrl = myODRoot,
                    isCustomDrive = _isCustomDrive,
                    driveType = DriveType.ExternalOneDrive,
                    hasGraphAccess = false,
                    MSEnpoint = AzureEndpoints.OneDriveEndpoint,
                    isConverged = false,
                    driveStatus = DriveStatus.Online,
                    primaryWebUrl = myOD.driveUrl,
                    isDeepLink = isDeepLink,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                if (MappingDataList.OneDrive == null) MappingDataList.OneDrive = new List<MappingDataOneDrive>();
                if (cacheMode != CacheRetrieval.Startup) MappingDataList.OneDrive.Add(myOD);
            }
            else if (driveUrl.ToString().Contains("[shortcuts]") && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapShortcutConverge))
            {
                // ODFC - Shortcuts
                var origDriveUrl = driveUrl;

                // The flag is set before any check, so it stays true even if the line later
                // returns with ValidationIssue.
                ShortcutConvergeEnabled = true;
                var shortcutConverge = new MappingDataShortcuts();
                mdg = new MappingDataGeneric
                {
                    lanlalorId = lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    isCustomDrive = _isCustomDrive,
                    driveType = DriveType.ShortcutConverge,
                    isConverged = true,
                    primaryWebUrl = driveUrl,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                // The host root serves as both drive root and auth-check URL until a successful
                // discovery replaces the auth-check URL with the first shortcut's webUrl.
                var root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                mdg.driveRoot = root;
                mdg.AuthCheckUrl = root;
                AzureEndpoints.SharePointEndpoint = new Uri($@"{root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");
                mdg.MSEnpoint = AzureEndpoints.SharePointEndpoint;

                // Status is tracked in a local here and copied to mdg after the checks. When the
                // user is not authenticated or the mode is Startup, it stays Pending.
                var status = DriveStatus.Pending;

                // When the basic app ID is configured, the shortcut drive is treated as a
                // ValidationIssue and is not recorded.
                if (notifyOnAdvancedAppId())
                {
                    if (UserDetails.IsAuthenticated && cacheMode != CacheRetrieval.Startup)
                    {
                        // Discovery stores its result in the global UserDetails.RootInfo, using
                        // Auto mode whatever cacheMode is.
                        UserDetails.RootInfo = OneDriveHandler.ODDiscovery(driveUrl, CacheRetrieval.Auto);
                        driveUrl = new Uri(UserDetails.RootInfo.webUrl);

                        status = DriveStatus.Online;
                        // A discovery result equal to the original marker URL means no real root
                        // was found.
                        if (origDriveUrl == driveUrl)
                        {
                            log.Entry(39608, EventLogEntryType.Warning, false, "");
                            status = DriveStatus.ValidationIssue;
                        }
                        else
                        {

                            var myShortcutConverge = OneDriveHandler.ShortcutConvergeDiscovery(cacheMode, mdg.lanlalorId);
                            log.Entry(39744, EventLogEntryType.Information, true);

                            // Only in ADWithSRVFallback mode does a Fallback response mark the
                            // drive Failed. Failed is still recorded, unlike ValidationIssue.
                            if (cacheMode == CacheRetrieval.ADWithSRVFallback && (myShortcutConverge?.ResponseType == DiscoveryResponseType.Fallback))
                            {
                                log.Entry(39431, EventLogEntryType.Information, true);
                                status = DriveStatus.Failed;
                            }
                            else if (myShortcutConverge?.shortcuts == null || myShortcutConverge.shortcuts.Count() == 0) status = DriveStatus.ValidationIssue;
                            else
                            {
                                mdg.hasGraphAccess = true;
                                shortcutConverge.lanlalorId = mdg.lanlalorId;
                                shortcutConverge.sites = myShortcutConverge.shortcuts;
                                // FirstOrDefault cannot return null here, because the branch is
                                // reached only with a non-empty shortcut list.
                                mdg.AuthCheckUrl = new Uri(shortcutConverge.sites.FirstOrDefault().webUrl);
                                mdg.driveStatus = DriveStatus.Online;
                                mdg.rebuildCache = myShortcutConverge.RebuildCache;
                            }
                        }
                    }
                }
                else
                {
                    status = DriveStatus.ValidationIssue;
                }

                // A ValidationIssue returns before AllMappings is touched, so any earlier entry
                // for this lanlalorId stays.
                if (status == DriveStatus.ValidationIssue) return;
                // This copies the local status onto mdg and overwrites whatever the success path
                // set. In that path the local is still Online, set at the start of discovery.
                mdg.driveStatus = status;

                if (MappingDataList.Shortcuts == null) MappingDataList.Shortcuts = new List<MappingDataShortcuts>();
                // On Pending or Failed, the added MappingDataShortcuts has no lanlalorId or sites
                // set.
                if (cacheMode != CacheRetrieval.Startup) MappingDataList.Shortcuts.Add(shortcutConverge);
            }
            else if (driveUrl.ToString().Contains("[teamsites]") && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapTeams))
            {
                // Teams
                MSTeamConvergeEnabled = true;
                // This follows the shortcut branch but writes mdg.driveStatus directly and has no
                // URL-equality check.
                var msTeamConverge = new MappingDataMSTeams();
                mdg = new MappingDataGeneric
                {
                    lanlalorId = lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    isCustomDrive = _isCustomDrive,
                    driveType = DriveType.MSTeamConverge,
                    isConverged = true,
                    primaryWebUrl = driveUrl,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                var root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                mdg.driveRoot = root;
                mdg.AuthCheckUrl = root;
                AzureEndpoints.SharePointEndpoint = new Uri($@"{root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");
                mdg.MSEnpoint = AzureEndpoints.SharePointEndpoint;
                if (notifyOnAdvancedAppId())
                {
                    if (UserDetails.IsAuthenticated && cacheMode != CacheRetrieval.Startup)
                    {
                        // Team discovery runs with the caller's cacheMode and this drive's
                        // lanlalorId.
                        var myMSTeamConverge = TeamSiteHandler.MSTeamConvergeDiscovery(cacheMode, mdg.lanlalorId);
                        log.Entry(39430, EventLogEntryType.Information, true);

                        if (cacheMode == CacheRetrieval.ADWithSRVFallback && (myMSTeamConverge?.ResponseType == DiscoveryResponseType.Fallback))
                        {
                            log.Entry(39431, EventLogEntryType.Information, true);
                            mdg.driveStatus = DriveStatus.Failed;
                        }
                        else if (myMSTeamConverge?.Teams == null || myMSTeamConverge.Teams.Count() == 0) mdg.driveStatus = DriveStatus.ValidationIssue;
                        else
                        {
                            mdg.hasGraphAccess = true;
                            msTeamConverge.lanlalorId = mdg.lanlalorId;
                            msTeamConverge.teams = myMSTeamConverge.Teams;
                            // The first team's webUrl becomes the auth-check URL; the count check
                            // above makes the list non-empty.
                            mdg.AuthCheckUrl = new Uri(msTeamConverge.teams.FirstOrDefault().webUrl);
                            mdg.driveStatus = DriveStatus.Online;
                            mdg.rebuildCache = myMSTeamConverge.RebuildRequired;
                        }
                    }
                    else mdg.driveStatus = DriveStatus.Pending;
                }
                else
                {
                    mdg.driveStatus = DriveStatus.ValidationIssue;
                }

                // With ValidationIssue the method ends before AllMappings and the typed list are
                // touched.
                if (mdg.driveStatus == DriveStatus.ValidationIssue) return;

                if (MappingDataList.MSTeams == null) MappingDataList.MSTeams = new List<MappingDataMSTeams>();
                if (cacheMode != CacheRetrieval.Startup) MappingDataList.MSTeams.Add(msTeamConverge);
            }
            else if ((driveUrl.ToString().Contains("[fullconverge]") && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapFullConverge)) || (driveUrl.ToString().Contains("[sharepointsites]") && !GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapSPSites)))
            {
                // SPoint Sites
                var spConverge = new MappingDataSPSites();
                // A URL containing [fullconverge] is typed as full converge even if it also
                // contains [sharepointsites].
                var spType = driveUrl.ToString().Contains("[fullconverge]") ? DriveType.SharePointFullConverge : DriveType.SharePointSiteConverge;
                if (spType == DriveType.SharePointFullConverge) FullConvergeConvergeEnabled = true;
                else SPSitesConvergeEnabled = true;
                mdg = new MappingDataGeneric
                {
                    lanlalorId = lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    isCustomDrive = _isCustomDrive,
                    driveType = spType,
                    isConverged = true,
                    primaryWebUrl = driveUrl,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                var root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                mdg.driveRoot = root;
                mdg.AuthCheckUrl = root;
                AzureEndpoints.SharePointEndpoint = new Uri($@"{root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");
                mdg.MSEnpoint = AzureEndpoints.SharePointEndpoint;
                if (notifyOnAdvancedAppId())
                {
                    if (UserDetails.IsAuthenticated && cacheMode != CacheRetrieval.Startup)
                    {
                        // The asynchronous ConvergeAll call is blocked on with GetResult, so the
                        // calling thread waits until site discovery completes.
                        var mySPConverge = SharePointHandler.ConvergeAll(cacheMode, mdg.lanlalorId, spType).ConfigureAwait(false).GetAwaiter().GetResult();
                        log.Entry(39434, EventLogEntryType.Information, true);
                        if (cacheMode == CacheRetrieval.ADWithSRVFallback && (mySPConverge?.ResponseType == DiscoveryResponseType.Fallback))
                        {
                            log.Entry(39435, EventLogEntryType.Information, true);
                            mdg.driveStatus = DriveStatus.Failed;
                        }
                        else if (mySPConverge?.Sites == null || mySPConverge.Sites.Count() == 0)
                        {
                            log.Entry(39611, EventLogEntryType.Information, true);
                            mdg.driveStatus = DriveStatus.ValidationIssue;
                        }
                        else
                        {
                            log.Entry(39436, EventLogEntryType.Information, true);
                            mdg.hasGraphAccess = true;
                            spConverge.lanlalorId = mdg.lanlalorId;
                            spConverge.sites = mySPConverge.Sites;
                            // The first discovered site's webUrl becomes the auth-check URL; the
                            // non-empty check above makes FirstOrDefault non-null.
                            mdg.AuthCheckUrl = new Uri(spConverge.sites.FirstOrDefault().webUrl);
                            mdg.driveStatus = DriveStatus.Online;
                            mdg.rebuildCache = mySPConverge.RebuildCache;
                        }
                    }
                    else mdg.driveStatus = DriveStatus.Pending;
                }
                else
                {
                    mdg.driveStatus = DriveStatus.ValidationIssue;
                }

                if (mdg.driveStatus == DriveStatus.ValidationIssue) return;

                // Full-converge and site-converge records go to separate typed lists, even though
                // both use MappingDataSPSites.
                if (spType == DriveType.SharePointFullConverge)
                {
                    if (MappingDataList.SPFullConverge == null) MappingDataList.SPFullConverge = new List<MappingDataSPSites>();
                    if (cacheMode != CacheRetrieval.Startup) MappingDataList.SPFullConverge.Add(spConverge);
                }
                else if (spType == DriveType.SharePointSiteConverge)
                {
                    if (MappingDataList.SPSites == null) MappingDataList.SPSites = new List<MappingDataSPSites>();
                    if (cacheMode != CacheRetrieval.Startup) MappingDataList.SPSites.Add(spConverge);
                }
            }
            else if (!GeneralSettings.SyncClientDetectionOptions.HasFlag(LANLALOR.CDM.Models.SyncClientDetection.SyncClientOverrideOptions.DoNotMapSharePointStatic))
            {
                var mySite = new MappingDataSPStatic();
                var path = driveUrl.AbsolutePath.TrimEnd('/')?.ToLowerInvariant();
                var _root = new Uri($"{driveUrl.Scheme}://{driveUrl.Host}".ToLowerInvariant());
                mySite.driveUrl = new Uri($"{_root}{path?.TrimStart('/')}");
                mySite.lanlalorId = lanlalorId;
                AzureEndpoints.SharePointEndpoint = new Uri($@"{_root.GetLeftPart(UriPartial.Authority)}/_forms/default.aspx{GeneralSettings.LoginUrlSuffix}");
                mdg = new MappingDataGeneric
                {
                    lanlalorId = lanlalorId,
                    driveLabel = _driveLabel,
                    driveLetter = driveLetter,
                    driveRoot = _root,
                    isCustomDrive = _isCustomDrive,
                    driveType = DriveType.SharePointStatic,
                    AuthCheckUrl = mySite.driveUrl,
                    MSEnpoint = AzureEndpoints.SharePointEndpoint,
                    isConverged = false,
                    primaryWebUrl = mySite.driveUrl,
                    createAsFolder = _createAsFolder,
                    addToQuickAccess = _addToQuickAccess
                };

                if (UserDetails.IsAuthenticated && cacheMode != CacheRetrieval.Startup)
                {
                    // When discovery returns no site, the drive is marked ValidationIssue but
                    // still recorded, unlike in the converged branches.
                    mySite.site = SharePointHandler.SPSiteByPathDiscovery(mySite.driveUrl, cacheMode);
                    if (mySite.site == null)
                    {
                        log.Entry(39437, EventLogEntryType.Information, true);
                        mdg.driveStatus = DriveStatus.ValidationIssue;
                    }
                    else
                    {
                        mdg.hasGraphAccess = true;

                        // After a successful lookup the auth-check URL becomes the discovered
                        // site's webUrl instead of the configured path.
                        mdg.AuthCheckUrl = new Uri(mySite.site.webUrl);
                        
                        mdg.driveStatus = DriveStatus.Online;
                    }                    
                }
                else mdg.driveStatus = DriveStatus.Pending;


                if (MappingDataList.SPStatic == null) MappingDataList.SPStatic = new List<MappingDataSPStatic>();
                if (cacheMode != CacheRetrieval.Startup) MappingDataList.SPStatic.Add(mySite);
            }

            if (mdg != null)
            {
                // Except for the discovered personal-storage drive, every recorded line writes the
                // scheme and host of its auth check URL to "BaseHost", so the last such line wins.
                if (!mdg.driveType.Equals(DriveType.MyOneDrive))
                {
                    // CreateSubKey opens the key for writing or creates it. Both keys are disposed
                    // by the using blocks.
                    using (var MyBase = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                    using (var ExpUserkey = MyBase.CreateSubKey(@"SOFTWARE\IAM Cloud\CloudDriveMapper", true))
                        ExpUserkey.SetValue("BaseHost", $"{mdg.AuthCheckUrl.Scheme}://{mdg.AuthCheckUrl.Host}");
                }
                // Add to master list
                var mappedSite = MappingDataList.AllMappings.FirstOrDefault(s => s.lanlalorId.Equals(mdg.lanlalorId));
                // Matching is by lanlalorId. An existing entry is removed and the new one inserted
                // at the position AddToMappingList picks for its type, not at the old index.
                if (mappedSite == null) AddToMappingList(mdg);
                else
                {
                    MappingDataList.AllMappings.Remove(mappedSite);
                    AddToMappingList(mdg);
                }
            }

        }

        /// <summary>
        /// Each of these checks only sets its flag to true and never clears it, so callers pass in
        /// false. Any field containing the word matches; for example, "notcustomdrive" also counts.
        /// </summary>
        static void CustomDriveCheck(string[] rawDrive, ref bool _isCustomDrive)
        {
            // Custom Drive
            if (rawDrive.Any(s => s.IndexOf("customdrive", StringComparison.InvariantCultureIgnoreCase) > -1))
            {
                _isCustomDrive = true;
            }
        }

        static void CreateAsFolderCheck(string[] rawDrive, ref bool _createAsFolder)
        {
            // Create As Folder
            if (rawDrive.Any(s => s.IndexOf("createasfolder", StringComparison.InvariantCultureIgnoreCase) > -1))
            {
                _createAsFolder = true;
            }
        }

        static void AddToQuickAccessCheck(string[] rawDrive, ref bool _addToQuickAccess)
        {
            // Add To Quick Access
            if (rawDrive.Any(s => s.IndexOf("addtoquickaccess", StringComparison.InvariantCultureIgnoreCase) > -1))
            {
                _addToQuickAccess = true;
            }
        }

        /// <summary>
        /// The resulting order puts unconverged drives at the front, newest first; Teams and
        /// shortcut drives right after the last unconverged one; site-converge drives before the
        /// first full-converge one; and full-converge drives at the end. For example, static A,
        /// static B, Teams T, full F, then sites S gives [B, A, T, S, F].
        /// </summary>
        static void AddToMappingList(MappingDataGeneric mdg)
        {
            try
            {
                var driveCount = MappingDataList.AllMappings.Count();
                
                // Inserting at index 0 reverses the arrival order of unconverged drives.
                if (!mdg.isConverged) MappingDataList.AllMappings.Insert(0,mdg);
                // Insert Full Converge last in the list
                else if (mdg.driveType == DriveType.SharePointFullConverge) MappingDataList.AllMappings.Add(mdg);
                // Insert SharePoint Sites if there is a Full Converge
                else if (mdg.driveType == DriveType.SharePointSiteConverge)
                {
                    var fullConverge = MappingDataList.AllMappings.FirstOrDefault(m => m.driveType == DriveType.SharePointFullConverge);
                    if (fullConverge == null) MappingDataList.AllMappings.Add(mdg);
                    else
                    {
                        var indexOfFull = MappingDataList.AllMappings.IndexOf(fullConverge);
                        // Inserting at the full-converge entry's index moves that entry one slot
                        // right, keeping it behind the site drives.
                        MappingDataList.AllMappings.Insert(indexOfFull, mdg);
                    }
                }
                // Insert MSTeams after the last unconverged drive
                else if (mdg.driveType == DriveType.MSTeamConverge)
                {
                    //MS Team Converge
                    var unmappedSite = MappingDataList.AllMappings.LastOrDefault(m => !m.isConverged);
                    if (unmappedSite == null) MappingDataList.AllMappings.Insert(0, mdg);
                    else
                    {
                        var indexOfLast = MappingDataList.AllMappings.LastIndexOf(unmappedSite);
                        // The new entry goes one slot past the last unconverged drive. For [B, A,
                        // F], a Teams drive lands at index 2, giving [B, A, T, F].
                        MappingDataList.AllMappings.Insert(indexOfLast+1, mdg);
                    }
                }
                else if (mdg.driveType == DriveType.ShortcutConverge)
                {
                    var unmappedSite = MappingDataList.AllMappings.LastOrDefault(m => !m.isConverged);
                    // Shortcut drives use the same placement as Teams drives. When a Teams drive
                    // is already there, the newer one goes before it.
                    if (unmappedSite == null) MappingDataList.AllMappings.Insert(0, mdg);
                    else
                    {
                        var indexOfLast = MappingDataList.AllMappings.LastIndexOf(unmappedSite);
                        MappingDataList.AllMappings.Insert(indexOfLast+1, mdg);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. After the removal in DrivePrep, the drive can
                // then be missing from AllMappings.
                log.Entry(39612, EventLogEntryType.Error, false, $" {ex.Message}");
            }
        }

        /// <summary>
        /// Returns false only when the configured app ID equals App.azureAppIDBasic. In that case a
        /// warning is logged on every call, and the warning bubble is shown the first time only.
        /// </summary>
        public static bool notifyOnAdvancedAppId()
        {
            if (GeneralSettings.AzureApp.AzureAppId == App.azureAppIDBasic)
            {
                log.Entry(39373, EventLogEntryType.Warning, false);
                if (!AdvanceKeyPopupShown)
                {
                    App.ShowBubble(Language.Resource.Bubble1, NotificationTypes.Authentication, ToolTipIcon.Warning,
                        new Uri("https://support.telmemex.com/support/solutions/articles/12000055246-running-cloud-drive-mapper-for-the-first-time-granting-azure-ad-permissions"), neverToExpire: true);
                    AdvanceKeyPopupShown = true;
                }
                return false;
            }
            else return true;
        }

        #region CacheFilesOps

        /// <summary>
        /// The cloud-stored list is tried first, and any non-null result is returned, even an empty
        /// one. Only a null result leads to the local file.
        /// </summary>
        internal static List<Model.CustomListViewData> getCustomDrives()
        {
            var customDrives = new List<Model.CustomListViewData>();
            log.Entry(39441, EventLogEntryType.Information, true);
            // ConvergeCache
            customDrives = OneDriveHandler.CustomDrivesDiscovery();
            if (customDrives != null)
            {
                log.Entry(39374, EventLogEntryType.Information, true, $"Found custom drives on OD cache: {customDrives.Count()}");
                return customDrives;
            }
            else
            {
                //Local Cache
                log.Entry(39442, EventLogEntryType.Information, true);
                if (customDrives == null || customDrives.Count == 0)
                {
                    try
                    {
                        using (Stream stream = File.Open(GeneralSettings.customDriveConfigPath, FileMode.Open))
                        {
                            var content = stream.ToEncodedString();
                            var customList = JSONSerializer<Model.CustomListResponses>.Deserialize(content);
                            // A file saved for another user is ignored and the method returns
                            // null.
                            if (customList?.username != UserDetails.Username)
                            {
                                log.Entry(39438, EventLogEntryType.Warning, true);
                            }
                            else
                            {
                                if (customDrives == null) customDrives = new List<Model.CustomListViewData>();
                                foreach (var rawDrive in customList.CustomDrives)
                                {
                                    // The numeric DriveType is cast to Model.DriveMapType. An
                                    // invalid webUrl makes new Uri throw, which drops the whole
                                    // file through the catch below.
                                    customDrives.Add(new Model.CustomListViewData(rawDrive.driveLetter, rawDrive.site, rawDrive.library, rawDrive.friendlyName, new Uri(rawDrive.webUrl), siteId: rawDrive.siteid, libraryId: rawDrive.libraryid, driveType: (Model.DriveMapType)rawDrive.DriveType));
                                }
                                log.Entry(39439, EventLogEntryType.Information, true, $"{customDrives.Count()}");
                                return customDrives;
                            }

                        }

                    }
                    catch (Exception _ex)
                    {
                        // A missing file or bad JSON is logged as a warning, and the method
                        // returns null.
                        log.Entry(39440, EventLogEntryType.Warning, true, _ex.Message ?? "");
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Reads a site cache file. The file is ignored when its username or assembly version
        /// differs from the current one. When the local file gives nothing, the cloud-stored copy
        /// is tried unless onlyInRamCache is set, and it is written locally if updateLocalFromOd is true.
        /// </summary>
        internal static CacheResponse getMyCache(string path, bool updateLocalFromOd = true, bool onlyInRamCache = false)
        {
            // Returns the local cache with a refresh flag, or the cloud copy, or null when both
            // give nothing.
            var myCache = new List<SPSite>();
            try
            {
                using (Stream stream = File.Open(path, FileMode.Open))
                {
                    var content = stream.ToEncodedString();
                    var mySites = JSONSerializer<SPSitesResponse>.Deserialize(content);

                    // If reading lastupdated throws, the age stays at 26 hours.
                    TimeSpan tSpan = new TimeSpan(26, 0, 0);
                    try
                    {
                        tSpan = DateTime.UtcNow - mySites.lastupdated;
                    }
                    catch (Exception)
                    {
                    }
                    // A cache written by a different user or assembly version is skipped, and the
                    // method falls through to the cloud fallback.
                    if (mySites?.username != UserDetails.Username || mySites?.version != AssemblyVersion)
                    {
                        log.Entry(39449, EventLogEntryType.Warning, true, $" Content Username/Version: {mySites?.username}/{mySites?.version}, Current Username/Version: {UserDetails.Username}/{AssemblyVersion}");
                    }
                    else
                    {
                        bool refresh = false;
                        // An old cache is still returned but flagged for rebuild. For example,
                        // with a 60-minute limit, a file written 90 minutes ago gives refresh =
                        // true.
                        if (tSpan.TotalMinutes > GeneralSettings.CacheRebuildLimitInMin)
                        {
                            refresh = true;
                            log.Entry(33333, EventLogEntryType.Warning, true, $"{tSpan.TotalMinutes} ({mySites?.lastupdated}) minutes have passed so rebuilding the cache after initial mapping for {path}");
                        }
                        foreach (var spSite in mySites.value)
                        {
                            // Null entries in the file are skipped.
                            if (spSite == null)
                            {
                                continue;
                            }
                            // Only the listed properties are copied into each new SPSite.
                            myCache.Add(new SPSite
                            {
                                originalPathLookup = spSite.originalPathLookup,
                                description = spSite.description,
                                displayName = spSite.displayName,
                                doclibs = spSite.doclibs,
                                lanlalorFriendlyName = spSite.lanlalorFriendlyName,
                                id = spSite.id,
                                isRoot = spSite.isRoot,
                                name = spSite.name,
                                successfullyMapped = spSite.successfullyMapped,
                                webUrl = spSite.webUrl,
                                IsTeam = spSite.IsTeam,
                                MSTeamInfo = spSite.MSTeamInfo,
                                TypeOrigin = spSite.TypeOrigin,
                                MSGroupInfo = spSite.MSGroupInfo,
                                EvaluatedDocLib = spSite.EvaluatedDocLib,
                                webId = spSite.webId,
                                webTemplate = spSite.webTemplate
                            });
                        }
                        log.Entry(39450, EventLogEntryType.Information, true, $"{myCache.Count()}");
                        return new CacheResponse(myCache, refresh);
                    }
                }
            }
            catch (Exception _ex)
            {
                // A missing file, bad JSON or an empty value array lands here and is logged. The
                // cloud fallback below then applies.
                log.Entry(39451, EventLogEntryType.Warning, true, _ex.Message ?? "");
            }

            // This is reached only after an exception or a username or version mismatch. A valid,
            // current file returns above, even when it lists no sites.
            if (myCache.Count() == 0 && !onlyInRamCache)
            {
                log.Entry(39452, EventLogEntryType.Information, true);
                //ConvergeCache Get
                var odMyCache = OneDriveHandler.MyCacheDiscovery(path);
                if (odMyCache?.Cache != null)
                {
                    if (updateLocalFromOd)
                    {
                        log.Entry(39453, EventLogEntryType.Information, true, $"{odMyCache.Cache.Count()}");
                        SaveMyCacheLocal(odMyCache.Cache, path);
                    }
                    // The cloud response is returned as received, including its own refresh flag.
                    return odMyCache;
                }
                else log.Entry(39454, EventLogEntryType.Information, true);
            }

            return null;
        }

        /// <summary>
        /// Stamps the list with the current username, assembly version and UTC time, which
        /// getMyCache checks on read, then overwrites the file.
        /// </summary>
        internal static SPSitesResponse SaveMyCacheLocal(List<SPSite> myCache, string path)
        {
            var mySites = new SPSitesResponse() { value = myCache.ToArray() };
            mySites.username = UserDetails.Username;
            mySites.version = AssemblyVersion;
            mySites.lastupdated = DateTime.UtcNow;
            try
            {
                // A failure to create the parent folder is ignored. The StreamWriter below then
                // throws to the caller.
                DirectoryInfo di = Directory.CreateDirectory(Directory.GetParent(path).ToString());
                di.Refresh();
            }
            catch (Exception)
            {
            }

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(path, false))
            {

                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Raising MaxJsonLength keeps large site lists from exceeding the serializer's
                // default limit, which makes Serialize throw.
                serializer.MaxJsonLength = Int32.MaxValue;
                string json = serializer.Serialize(mySites);
                // The whole list is written as one JSON line, and the false append flag replaces
                // any earlier content.
                file.WriteLine(json);
            }
            return mySites;
        }

        internal static SPSite getMyCacheSBNLocal(Uri siteUrl, string path)
        {
            // The cloud copy may still be consulted, but with updateLocalFromOd false it is not
            // written to this path.
            var cache = getMyCache(path, false);
            if (cache?.Cache != null)
            {
                // Sites are matched by Uri equality on originalPathLookup.
                var mySPSite = cache.Cache.FirstOrDefault(s => s.originalPathLookup == siteUrl);
                log.Entry(39466, EventLogEntryType.Information, true, $"{mySPSite?.originalPathLookup}");
                if (mySPSite == null) return null;

                // A found site is also written to the site-by-name cache file.
                SaveSPSiteByNameFile(mySPSite);
                return mySPSite;
            }
            else
            {
                log.Entry(39467, EventLogEntryType.Information, true);
                return null;
            }
        }

        internal static void SaveSPSiteByNameFile(SPSite _site)
        {
            // This is a read-modify-write. A missing, foreign-user or other-version file starts a
            // fresh list, and the cloud copy may be used in its place.
            var cache = getMyCache(GeneralSettings.mySPSiteByNameConfigPath, false);
            var cacheList = cache?.Cache ?? new List<SPSite>();
            var insertSite = cacheList.FirstOrDefault(x => x?.originalPathLookup == _site.originalPathLookup);
            // Any entry with the same originalPathLookup is replaced, so each path appears once
            // and the newest entry is last.
            if (insertSite != null) cacheList.Remove(insertSite);
            cacheList.Add(_site);

            SaveMyCacheLocal(cacheList, GeneralSettings.mySPSiteByNameConfigPath);
        }
        #endregion

        #region UnMapping

        /// <summary>
        /// Exceptions are logged through CdmLogger.Log.Entry and swallowed, so they do not reach
        /// the exit path.
        /// </summary>
        internal static void UnMapDrivesOnExit()
        {
            try
            {
                UnMapDrives();
            }
            catch (Exception exception)
            {
                CdmLogger.Log.Entry(34038, EventLogEntryType.Error, false, exception.Message);
            }
        }

        /// <summary>
        /// With no argument, every successfully mapped entry in AllMappings is processed. With a
        /// drive, only that one is unmapped.
        /// </summary>
        internal static void UnMapDrives(MappingDataGeneric drive = null)
        {
            List<Uri> _myHosts = new List<Uri>();
            bool removeFolderRedirections = false;
            if (drive == null)
            {
                if (MappingDataList.AllMappings != null && MappingDataList.AllMappings.Count() > 0)
                {
                    foreach (var mappedDrive in MappingDataList.AllMappings)
                    {
                        // Entries never flagged successfullyMapped are left alone.
                        if (mappedDrive.successfullyMapped)
                        {
                            var myUrl = mappedDrive.AuthCheckUrl;
                            _myHosts.Add(new Uri($@"{myUrl.Scheme}://{myUrl.Host}"));

                            // Directory.Exists on "Z:" tests whether the drive root is still
                            // reachable before unmapping.
                            if (Directory.Exists(mappedDrive.driveLetter + ":"))
                            {
                                var netDrive = new NetworkDrive() { LocalDrive = mappedDrive.driveLetter, DriveLabel = mappedDrive.driveLabel };
                                // The entry's converged, create-as-folder and quick-access flags
                                // are passed through so NetworkDrive can undo the matching setup.
                                netDrive.UnMapDrive(mappedDrive.isConverged, mappedDrive.createAsFolder, mappedDrive.addToQuickAccess, false);
                                removeFolderRedirections = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // The single-drive path skips the successfullyMapped and existence checks and
                // leaves removeFolderRedirections false.
                log.Entry(39560, EventLogEntryType.Warning, true, $" {drive.driveLetter}");
                var netDrive = new NetworkDrive() { LocalDrive = drive.driveLetter, DriveLabel = drive.driveLabel };
                netDrive.UnMapDrive(drive.isConverged, drive.createAsFolder, drive.addToQuickAccess, false);
            }

            // Folder redirections are refreshed once, and only if at least one drive was unmapped
            // in the loop.
            if (removeFolderRedirections) FolderRedirection.FullRefresh();
        }

        #endregion
    }

}
