using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;
using FENDAVIO.Helper;
using FENDAVIO.Helper.MSAL;
using FENDAVIO.Extensions;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.SyncClientDetection;
using Logger;
using Newtonsoft.Json;
using TelmeMex.Network;
using DriveType = LANLALOR.CDM.Models.DriveType;

namespace FENDAVIO
{
    /// <summary>
    /// The session work behind Main2 and its timers: connects the prepared drives, keeps them
    /// connected, rebuilds the discovered drive lists and tells the Office add-ins which letters
    /// are mapped.
    /// </summary>
    public static class TimerControls
    {
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);
        private static readonly object sessionLock = new object();
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

        public static DateTime MSTeamLastRebuild;
        public static DateTime ShortcutsLastRebuild;

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int InternetSetCookieEx(string url, string cookieName, string cookieData, int flags, IntPtr reserved);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// Renews the cookies of every prepared (Online) drive and connects those not connected:
        /// all of them when allDrives is set, otherwise (the session tick) those that were
        /// connected and have dropped. force first renews the sign-in. Returns false when a drive
        /// failed, so the caller can try again with force.
        /// </summary>
        public static bool SessionHandler(bool force = false, bool afterDrivePrep = false, bool allDrives = false)
        {
            if (UserDetails.SignedOut) return true;
            lock (sessionLock)
            {
                try
                {
                    log.Entry(39810, EventLogEntryType.Information, true, $" force={force} prep={afterDrivePrep} all={allDrives}");
                    if (force) RenewSignIn();
                    if (!UserDetails.IsAuthenticated) return false;

                    bool allMapped = true;
                    foreach (var mdg in MappingDataList.AllMappings.ToList())
                    {
                        if (mdg.driveStatus != DriveStatus.Online || string.IsNullOrEmpty(mdg.driveLetter)) continue;
                        try
                        {
                            SetCookies(mdg);
                            bool present = Directory.Exists(mdg.driveLetter + @":\");
                            if ((mdg.successfullyMapped && present) || (!mdg.successfullyMapped && !allDrives)) continue;
                            if (!MapDrive(mdg)) allMapped = false;
                        }
                        catch (Exception ex)
                        {
                            mdg.successfullyMapped = false;
                            allMapped = false;
                            log.Entry(39813, EventLogEntryType.Error, false, $" {mdg.driveLetter}: {ex.Message}");
                        }
                    }

                    UserDetails.driveCount = MappingDataList.AllMappings.Count(m => m.successfullyMapped);
                    WriteCoAuthMappings();
                    if (allDrives) PrepareFolderRedirection();
                    return allMapped;
                }
                catch (Exception ex)
                {
                    log.Entry(39826, EventLogEntryType.Error, false, $" {ex.Message}");
                    return false;
                }
            }
        }

        private static void RenewSignIn()
        {
            MsalAuthManager.RefreshAuthentication().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Hands the drive's current sign-in cookies to WinINet, whose cookies the WebClient
        /// redirector sends with each request to the site.
        /// </summary>
        private static void SetCookies(MappingDataGeneric mdg)
        {
            if (mdg.primaryWebUrl == null || !UserDetails.DriveAuthentications.TryGetValue(mdg.lanlalorId, out AuthenticationResult auth) || auth?.Cookies == null) return;
            string site = $"{mdg.primaryWebUrl.Scheme}://{mdg.primaryWebUrl.Host}";
            InternetSetCookieEx(site, "FedAuth", auth.Cookies.SharepointFedAuth, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
            InternetSetCookieEx(site, "rtFa", auth.Cookies.SharepointRtFa, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
        }

        /// <summary>
        /// Maps the letter. Converged and folder drives are a virtual drive on a local folder that
        /// holds a folder shortcut per site; folder drives on one letter share it.
        /// </summary>
        private static bool MapDrive(MappingDataGeneric mdg)
        {
            bool isVirtual = mdg.isConverged || mdg.createAsFolder;
            string share = isVirtual ? Path.Combine(GeneralSettings.convergedPath, mdg.driveLetter) : NetworkDrive.RemotePath(mdg.primaryWebUrl?.ToString());
            if (isVirtual) Directory.CreateDirectory(share);

            var drive = new NetworkDrive { LocalDrive = mdg.driveLetter, DriveLabel = mdg.driveLabel, ShareName = share };
            int result = isVirtual && Directory.Exists(mdg.driveLetter + @":\") ? 0 : drive.MapDrive(isVirtual);
            mdg.successfullyMapped = result == 0;
            log.Entry(mdg.successfullyMapped ? 39827 : 39813, mdg.successfullyMapped ? EventLogEntryType.Information : EventLogEntryType.Error,
                mdg.successfullyMapped, $" {mdg.driveLetter}: {share} ({result})");

            if (mdg.successfullyMapped && isVirtual) PopulateFolder(mdg, share);
            if (mdg.successfullyMapped && mdg.addToQuickAccess)
                QuickAccess.AddFolderToQuickAccess(mdg.driveLetter + @":\", mdg.driveLabel, IconHandler.lanlalorIconPath, default);
            return mdg.successfullyMapped;
        }

        /// <summary>
        /// Puts a folder shortcut per discovered site (a folder drive: its own site) into the
        /// drive's folder, opening the site through the WebDAV redirector.
        /// </summary>
        private static void PopulateFolder(MappingDataGeneric mdg, string folder)
        {
            var sites = !mdg.isConverged
                ? new[] { new SPSite { lanlalorFriendlyName = mdg.driveLabel, webUrl = mdg.primaryWebUrl?.ToString() } }
                // Each rebuild adds an entry for the drive: only its latest one holds the sites of now.
                : (MappingDataList.MSTeams.LastOrDefault(t => t.lanlalorId == mdg.lanlalorId)?.teams ?? new List<SPSite>())
                    .Concat(MappingDataList.Shortcuts.LastOrDefault(t => t.lanlalorId == mdg.lanlalorId)?.sites ?? new List<SPSite>())
                    .Concat(MappingDataList.SPSites.LastOrDefault(t => t.lanlalorId == mdg.lanlalorId)?.sites ?? new List<SPSite>())
                    .Concat(MappingDataList.SPFullConverge.LastOrDefault(t => t.lanlalorId == mdg.lanlalorId)?.sites ?? new List<SPSite>())
                    .ToArray();
            string icon = mdg.driveType == DriveType.MSTeamConverge ? IconHandler.teamsIconPath : IconHandler.spoIconPath;

            // Shell32 needs a single-threaded apartment.
            var worker = new Thread(() =>
            {
                foreach (var site in sites)
                {
                    string name = site.lanlalorFriendlyName ?? site.displayName ?? site.name;
                    if (string.IsNullOrEmpty(name) || !Uri.TryCreate(site.webUrl, UriKind.Absolute, out Uri url)) continue;
                    try
                    {
                        if (ShortcutHelper.CheckFolderForShouldMap(url, mdg.driveLetter, folder, name))
                            QuickAccess.CreateFolderShortcut((folder + "\\" + name.SanitiseForFolder()).Trim(), NetworkDrive.RemotePath(site.webUrl), icon);
                        site.successfullyMapped = true;
                    }
                    catch (Exception ex)
                    {
                        log.Entry(39821, EventLogEntryType.Warning, false, $" {mdg.driveLetter}: {name}: {ex.Message}");
                    }
                }
            });
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
            worker.Join();
        }

        /// <summary>
        /// Queues the known folders the administrator redirects (FolderRedirectionSettings) into
        /// the user's OneDrive drive, or into the local sync folder when the sync client was found
        /// and is to be used; Main2 applies them with FolderRedirection.Action.
        /// </summary>
        private static void PrepareFolderRedirection()
        {
            var options = GeneralSettings.FolderRedirectionOptions;
            var sync = GeneralSettings.SyncClientDetectionOptions;
            if (UserDetails.FolderRedirectionEnabled || options == 0 || sync.HasFlag(SyncClientOverrideOptions.NoFolderRedirection)) return;
            string basePath = sync.HasFlag(SyncClientOverrideOptions.FolderRedirectionToLocal)
                ? GeneralSettings.SyncClientDetails?.LocalPath
                : MappingDataList.AllMappings.FirstOrDefault(m => m.driveType == DriveType.MyOneDrive && m.successfullyMapped)?.driveLetter + ":";
            if (string.IsNullOrEmpty(basePath) || basePath == ":") return;

            string Name(FolderRedirectionSettings flag, string folder) => options.HasFlag(flag) ? folder : null;
            UserDetails.FolderRedirectionDocumentsToRoot = options.HasFlag(FolderRedirectionSettings.FolderRedirectionDocumentsToRoot);
            UserDetails.FolderRedirectionDocuments = UserDetails.FolderRedirectionDocumentsToRoot ? "Documents" : Name(FolderRedirectionSettings.FolderRedirectionDocuments, "Documents");
            UserDetails.FolderRedirectionDesktop = Name(FolderRedirectionSettings.FolderRedirectionDesktop, "Desktop");
            UserDetails.FolderRedirectionPictures = Name(FolderRedirectionSettings.FolderRedirectionPictures, "Pictures");
            UserDetails.FolderRedirectionVideos = Name(FolderRedirectionSettings.FolderRedirectionVideos, "Videos");
            UserDetails.FolderRedirectionMusic = Name(FolderRedirectionSettings.FolderRedirectionMusic, "Music");
            UserDetails.FolderRedirectionFavorites = Name(FolderRedirectionSettings.FolderRedirectionFavorites, "Favorites");
            UserDetails.FolderRedirectionDownloads = Name(FolderRedirectionSettings.FolderRedirectionDownloads, "Downloads");
            UserDetails.FolderRedirectionRoot = basePath;
            UserDetails.FolderRedirectionEnabled = true;
            try
            {
                bool queued = FolderRedirection.RedirectDocuments(basePath) | FolderRedirection.RedirectDesktop(basePath)
                    | FolderRedirection.RedirectPictures(basePath) | FolderRedirection.RedirectVideos(basePath)
                    | FolderRedirection.RedirectMusic(basePath) | FolderRedirection.RedirectFavorites(basePath)
                    | FolderRedirection.RedirectDownloads(basePath);
                UserDetails.RedirApplied = queued;
            }
            catch (Exception ex)
            {
                log.Entry(39820, EventLogEntryType.Error, false, $" {basePath}: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes the letter and web address of each drive mapped onto one site where the Office
        /// add-ins read them (CoAuthMappings), so a document saved on it can be reopened online.
        /// </summary>
        internal static void WriteCoAuthMappings()
        {
            var config = new CoAuthConfig();
            foreach (var m in MappingDataList.AllMappings.Where(m => m.successfullyMapped && !m.isConverged && !m.createAsFolder && m.primaryWebUrl != null && !string.IsNullOrEmpty(m.driveLetter)))
                config.MappingItems.Add(new CoAuthItem(char.ToUpperInvariant(m.driveLetter[0]), m.primaryWebUrl.ToString()));

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(GeneralSettings.CoAuthMappingConfig));
                File.WriteAllText(GeneralSettings.CoAuthMappingConfig, JsonConvert.SerializeObject(config));
            }
            catch (Exception ex)
            {
                log.Entry(39814, EventLogEntryType.Warning, false, $" {GeneralSettings.CoAuthMappingConfig}: {ex.Message}");
            }
        }

        /// <summary>
        /// Rediscovers the converged drives from their mapping lines and connects what is new.
        /// The first pass after mapping only rebuilds the lists whose cache was found stale.
        /// </summary>
        public static void driveListRebuild(bool initialRebuild)
        {
            if (MappingHandler.DriveRebuildIsInProcess || UserDetails.RawMappedDrives == null) return;
            MappingHandler.DriveRebuildIsInProcess = true;
            try
            {
                foreach (var raw in UserDetails.RawMappedDrives.ToList())
                {
                    var mdg = MappingDataList.AllMappings.FirstOrDefault(m => m.lanlalorId == raw.LanlalorId);
                    if (mdg == null || !mdg.isConverged || (initialRebuild && !mdg.rebuildCache)) continue;
                    log.Entry(39815, EventLogEntryType.Information, true, $" {mdg.driveLetter}");
                    MappingHandler.DrivePrep(Regex.Split(raw.RawValue, @"\[\|\]"), CacheRetrieval.RebuildCache, raw.LanlalorId);
                }
                SessionHandler(false, false, true);
            }
            catch (Exception ex)
            {
                log.Entry(39816, EventLogEntryType.Error, false, $" {ex.Message}");
            }
            finally
            {
                MappingHandler.DriveRebuildIsInProcess = false;
            }
        }

        /// <summary>
        /// Clears Internet Explorer's (WinINet's) cookies and, unless ignoreUnC is 1, its cached
        /// files, without showing the browser's dialog.
        /// </summary>
        public static void ClearIESilently(int ignoreUnC, string reason = null)
        {
            // ClearMyTracksByProcess: 2 = cookies, 8 = temporary internet files
            int flags = ignoreUnC == 1 ? 2 : 2 | 8;
            log.Entry(39817, EventLogEntryType.Information, true, $" {flags} {reason}");
            try
            {
                using (var p = Process.Start(new ProcessStartInfo("RunDll32.exe", $"InetCpl.cpl,ClearMyTracksByProcess {flags}") { CreateNoWindow = true, UseShellExecute = false }))
                    p?.WaitForExit(30000);
            }
            catch (Exception ex)
            {
                log.Entry(39818, EventLogEntryType.Warning, false, $" {ex.Message}");
            }
        }

        /// <summary>
        /// What a drive ("X:") stands for: the web address of a WebDAV network drive
        /// (\\host@SSL\DavWWWRoot\path → https://host/path), another network drive's remote path,
        /// or the folder behind a virtual drive (empty when the letter is not defined).
        /// </summary>
        public static string GetDrivePath(string localName)
        {
            int length = 1024;
            var remote = new StringBuilder(length);
            try
            {
                if (WNetGetConnection(localName, remote, ref length) != 0) return NetworkDrive.VDGetDriveMapping(localName[0]);
                var dav = Regex.Match(remote.ToString(), @"^\\\\([^\\@]+)(@SSL)?(?:@(\d+))?\\DavWWWRoot(.*)$", RegexOptions.IgnoreCase);
                if (!dav.Success) return remote.ToString();
                return (dav.Groups[2].Success ? "https://" : "http://") + dav.Groups[1].Value
                    + (dav.Groups[3].Success ? ":" + dav.Groups[3].Value : "") + dav.Groups[4].Value.Replace('\\', '/');
            }
            catch (Exception ex)
            {
                log.Entry(39819, EventLogEntryType.Warning, true, $" {localName}: {ex.Message}");
                return null;
            }
        }
    }
}
