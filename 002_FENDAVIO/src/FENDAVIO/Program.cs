/*
 * Runs the startup sequence of a drive-mapping client and then keeps its mapped drives fresh on
 * timers. Main2 resets the shared settings and applies registry values and command-line
 * parameters. It then authenticates, checks the licence and required services, and maps drives in
 * several ProcessMappings passes. Each gate that fails logs an event and returns early. When at
 * least one drive maps, two DispatcherTimers on the application dispatcher start a session refresh
 * and a drive-list rebuild, and an optional file watcher triggers folder refreshes. Each tick
 * hands its work to a new STA thread, so the UI dispatcher is never blocked by network calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.SyncClientDetection;
using FENDAVIO.Language;
using FENDAVIO.Extensions;
using FENDAVIO.Helper;
using FENDAVIO.Helper.Licence;
using FENDAVIO.Helper.MSAL;
using FENDAVIO.Helper.KnownFolders.RestartManager;
using FENDAVIO.Helper.SyncClientDetection;
using FENDAVIO.Helper.RPC;
using FENDAVIO.Model;
using System.Runtime.InteropServices;
using System.Text;
using Shell32;
using System.Runtime.InteropServices.ComTypes;
using System.Net;
using System.Windows.Threading;
using System.Reflection;
using Application = System.Windows.Application;
using System.Threading.Tasks;

namespace FENDAVIO
{
    /// <summary>
    /// All state is static, and the static settings classes are shared with the timer threads
    /// started below, so Main2 must run before either timer is started.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// One event logger is shared by Main2 and every timer and thread callback in this class.
        /// </summary>
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);
        /// <summary>
        /// Named after the assembly title and requested with initial ownership, so the first
        /// process to create it owns it; a later process opening the existing mutex does not get
        /// ownership from this constructor.
        /// </summary>
        internal static readonly Mutex mutex = new Mutex(true, AssemblyAccessor.AssemblyTitle);
        public static System.Threading.Thread sessionTimerThread;
        public static System.Threading.Thread driveListRebuildTimerThread;
        /// <summary>
        /// Both timers bind to App.Current.Dispatcher when the type is first initialised, so
        /// App.Current must already exist before any member of Program is touched. Their ticks run
        /// on that dispatcher thread.
        /// </summary>
        public static DispatcherTimer sessionTimer = new DispatcherTimer(DispatcherPriority.Background, App.Current.Dispatcher);
        public static DispatcherTimer driveListRebuildTimer = new DispatcherTimer(DispatcherPriority.Background, App.Current.Dispatcher);
        /// <summary>
        /// Stays null unless browser integration is enabled in Main2.
        /// </summary>
        public static JSONActionHandler browserExtensionHandler = null;

        [DllImport("kernel32.dll")]
        static extern uint GetLastError();

        /// <summary>
        /// The mpr.dll call writes the remote network name for a local device name into remoteName.
        /// length is passed by reference as the buffer size in characters, so the call can report
        /// the size it needs.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static public extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        [STAThread]
        public static void Main2(string[] args)
        {
            // Waits for any running map-all or rebuild pass to finish, polling every 10 seconds
            // with a warning each time. There is no timeout, so a flag left set keeps this loop
            // running.
            while (MappingHandler.MapAllIsInProcess || MappingHandler.DriveRebuildIsInProcess)
            {
                log.Entry(39532, EventLogEntryType.Warning, true);
                System.Threading.Thread.Sleep(10000);
            }

            // The mapping list is cleared before the settings are reset, so a repeated run starts
            // from an empty list.
            App.ClearMappingDataList();

            //Pre-Run
            UserDetails.IsAuthenticated = false;
            // These defaults are set before the registry and parameter steps so that those steps
            // can override them. IsBlocked starts true and IsLicenced false, so the licence gates
            // further down stop the run unless licence handling changes them.
            GeneralSettings.ForceLoginPrompt = false;
            GeneralSettings.IsBlocked = true;
            GeneralSettings.IsLicenced = false;
            GeneralSettings.LicenceExpired = false;
            GeneralSettings.CustomDriveSettings = CustomDriveSettings.None;
            GeneralSettings.IsTrial = false;
            GeneralSettings.CreateMySite = true;
            CommandLineParameters.AzureEnvironment = AzureEnvironment.Production;
            GeneralSettings.WriteLogToEventLog = true;
            GeneralSettings.CookieDuration = 30;
            GeneralSettings.SessionRefreshTimer = 5;
            GeneralSettings.AuthTimeout = 30000;
            UserDetails.AuthProblemDetected = false;
            GeneralSettings.FileWatcher = false;
            UserDetails.RawMappedDrives = null;
            GeneralSettings.LoginUrlSuffix = "_forms/default.aspx?Source=cookie";

            try
            {
                // A registry failure is logged and flags the tray icon as errored, but startup
                // goes on with the defaults above.
                StartupSettings.ProcessRegistry();
            }
            catch (Exception r)
            {
                log.Entry(30199, EventLogEntryType.Error, false, $"{r.Message} / {r.InnerException}");
                ProcessIcons.showError = true;
            }

            // Sets the rebuild interval, cache limit and HTTP throttling from the brake-mode check
            // before the parameters are read.
            ApplyRefreshMode();

            try
            {
                // Runs after the registry step, so any setting both steps touch ends up with the
                // parameter value.
                StartupSettings.ProcessParameters(args);
            }
            catch
            {
                log.Entry(30552, EventLogEntryType.Error);
                ProcessIcons.showError = true;
            }

            // The pre-cache clear-down deletes every cached config file. The converged folder is
            // deleted only when this is not a refresh run.
            if (GeneralSettings.PreCacheClearDown)
            {
                log.Entry(39509, EventLogEntryType.Information);
                FileFolderHandler.DeleteFile(GeneralSettings.mySPSitesConfigPath);
                FileFolderHandler.DeleteFile(GeneralSettings.myFullConvergeConfigPath);
                FileFolderHandler.DeleteFile(GeneralSettings.mySPConvergeConfigPath);
                FileFolderHandler.DeleteFile(GeneralSettings.mySPSiteByNameConfigPath);
                FileFolderHandler.DeleteFile(GeneralSettings.myMSTeamsConfigPath);
                FileFolderHandler.DeleteFile(GeneralSettings.myShortcutConfigPath);
                if (!GeneralSettings.IsRefresh) FileFolderHandler.DeleteFolder(GeneralSettings.convergedPath);
            }

            // The pre-auth clear-down is driven by a MasterOptions flag and removes stored cookies
            // before authentication starts.
            if (FlagsHelper.IsSet(MasterSettings.PreAuthClearDown, GeneralSettings.MasterOptions))
            {
                log.Entry(39594, EventLogEntryType.Information);
                CookieHandler.DeleteCookiesToDisk();
                TimerControls.ClearIESilently(ignoreUnC: 1);
            }

            try
            {
                // If construction throws, only a warning is logged. The null-conditional check
                // below then skips COM registration.
                App.coAuth = new CoAuth(log);
            }
            catch (Exception cer)
            {
                log.Entry(22222, EventLogEntryType.Warning, true, "Unable to instruct coAuth with exception " + cer.Message);
            }

            if (App.coAuth?.CoAuthIsEnforced == true)
            { App.coAuth.RegisterCOMApps(); }

            // Start the Browser Integration
            if (GeneralSettings.BrowserExtensionSettings != BrowserExtensionOptions.Disabled)
            {
                browserExtensionHandler = new JSONActionHandler();
                browserExtensionHandler.Start();
            }

            try
            {
                IconHandler.WriteCustomIconsFromResource();
            }
            catch (Exception ecx)
            {
                log.Entry(39395, EventLogEntryType.Error, false, $" {ecx.Message}");
            }

            // The relay is started only when no process with the relay's name is already running.
            // In that case RelayPort is not assigned here.
            if (GeneralSettings.EnableRelay)
            {
                var existingRelay = Process.GetProcessesByName("CDM.Proxy.API").FirstOrDefault();

                if (existingRelay == null)
                {
                    GeneralSettings.RelayPort = GeneralSettings.RelayPortStart;

                    // The listener list is read once. Contains then walks that snapshot for each
                    // candidate port. Example: a start port of 5000 with listeners on 5000 and
                    // 5001 ends at 5002.
                    var usedPorts = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(x => x.Port);
                    while (usedPorts.Contains(GeneralSettings.RelayPort))
                    {
                        GeneralSettings.RelayPort++;
                    }

                    var proc = new Process();
                    proc.StartInfo.FileName = GeneralSettings.RelayEXEFilePath;
                    proc.StartInfo.Arguments = $"{GeneralSettings.RelayPort}";
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.Start();

                    // Both handlers kill the relay and wait for it, so the child process does not
                    // outlive this one on normal exit or on an unhandled exception.
                    AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                    {
                        if (proc != null)
                        {
                            proc.Kill();
                            proc.WaitForExit();
                        }
                    };

                    AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                    {
                        if (proc != null)
                        {
                            proc.Kill();
                            proc.WaitForExit();
                        }
                    };
                }
            }

            try
            {
                // Get Username and Authenticate
                CDMAuthHandler.GetHRDUsername();
                // A missing username stops the app and throws into the generic catch below, which
                // logs and ends Main2.
                if (UserDetails.Username == null)
                {
                    log.Entry(30320, EventLogEntryType.Warning);
                    App.Stop(Resource.stop_1004, NotificationTypes.Authentication, 1);
                    throw new Exception();
                }

                // This can be picked up by the browser extensions to determine if CDM is passing authentication
                try
                {
                    // A 64-bit OS opens the default registry view and a 32-bit OS the 32-bit view.
                    // The username is then written under a CoAuth settings subkey, where other
                    // components can read it.
                    RegistryKey localKey;
                    if (Environment.Is64BitOperatingSystem)
                        localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                    else
                        localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

                    RegistryKey key;
                    key = localKey.CreateSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper\CoAuthSettings", true);
                    key.SetValue("LoggedInUser", UserDetails.Username);
                    key.Close();
                    localKey.Close();
                }
                catch (Exception)
                {
                    // Failure to write the username is only a warning and does not stop
                    // authentication.
                    log.Entry(22222, EventLogEntryType.Warning, true, "Unable to write username to the registry for CoAuth detection");
                }

                log.Entry(34062, EventLogEntryType.Information, true, UserDetails.Username);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                log.Entry(30403, EventLogEntryType.Error);
                return;
            }

            // Check Licence is valid and return settings
            try
            {
                // An empty licence goes to the else branch and stops the run. A licence that
                // decrypts to null stops it as well. Either way the thrown exception makes the
                // catch log and return.
                if (!string.IsNullOrEmpty(GeneralSettings.Licence))
                {
                    string[] dll = LicenceHandler.DecryptLicence();
                    if (dll == null)
                    {
                        log.Entry(30341, EventLogEntryType.Error);
                        App.Stop(Resource.stop_1009, NotificationTypes.Update, 3);
                        throw new Exception();
                    }

                    // Site and regular licences are parsed by different handlers. AssignSettings
                    // then applies whatever those handlers collected.
                    if (GeneralSettings.IsSiteLicence)
                        LicenceHandler.GetSiteLicenceSettingsAndMapping(dll);
                    else
                        LicenceHandler.GetRegularSettingsAndMapping(dll);

                    LicenceHandler.AssignSettings();

                    // A drive-availability check runs only when sequential drive letters were
                    // configured.
                    if (GeneralSettings.SequentialDriveLetters != null && GeneralSettings.SequentialDriveLetters.Count > 0)
                    {
                        log.Entry(39764, EventLogEntryType.Information, true);
                        LicenceHandler.DriveAvailabilityCheck();
                    }
                }
                else
                {
                    log.Entry(30341, EventLogEntryType.Error);
                    App.Stop(Resource.stop_1010, NotificationTypes.LicenceKey, 3);
                    throw new Exception();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception d)
            {
                log.Entry(39510, EventLogEntryType.Error, false, d.Message ?? "");
                return;
            }

            // Check for blocked & exisiting licence
            try
            {
                // The gates run in a fixed order: blocked (with a trial-specific message), then
                // unlicensed, then expired. Only the first failing gate reports, because each one
                // throws into the catch that logs, marks the icon and returns.
                if (GeneralSettings.IsBlocked)
                {
                    if (GeneralSettings.IsTrial)
                    {
                        log.Entry(30906, EventLogEntryType.Error);
                        App.Stop(Resource.stop_1000, NotificationTypes.Trial);
                        throw new Exception();
                    }

                    log.Entry(30905, EventLogEntryType.Error);
                    App.Stop(Resource.stop_1001, NotificationTypes.Update);
                    throw new Exception();
                }

                // No licence
                if (!GeneralSettings.IsLicenced)
                {
                    log.Entry(30906, EventLogEntryType.Error);
                    App.Stop(Resource.stop_1002, NotificationTypes.Update);
                    throw new Exception();
                }

                // Trial Expired
                if (GeneralSettings.LicenceExpired)
                {
                    log.Entry(30907, EventLogEntryType.Error);
                    App.Stop(Resource.stop_1032, NotificationTypes.Update); // Your trial has expired..
                    throw new Exception();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception g)
            {
                log.Entry(30401, EventLogEntryType.Error, false, g.Message.ToString());
                ProcessIcons.showError = true;
                return;
            }

            // Check Web Client Service
            try
            {
                // A WebClient service that cannot be brought to Running ends Main2 through the
                // catch below.
                WebClientServiceHandler();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception h)
            {
                log.Entry(39356, EventLogEntryType.Error, false, h.Message);
                ProcessIcons.showError = true;
                return;
            }

            // FileWatcher Service
            try
            {
                // If the service check throws, the assignment is skipped and FileWatcher keeps the
                // false set in the pre-run block.
                GeneralSettings.FileWatcher = FileWatcherServiceHandler();
                log.Entry(39765, EventLogEntryType.Information, true, $" {GeneralSettings.FileWatcher}");
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                log.Entry(39766, EventLogEntryType.Information);
            }

            // Restart Explorer to handle shell extensions
            try
            {
                RegistryKey localKey;
                if (Environment.Is64BitOperatingSystem)
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                else
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

                RegistryKey key = localKey.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Shell Extensions\Blocked");

                // Explorer is restarted only when the blocked-extension value has to change. A
                // missing value with DisableModernSharing set gets an empty value written. An empty value
                // with DisableModernSharing cleared gets deleted. Any other value is left as it is, so
                // Explorer is not restarted on every start.
                string data = (string)key.GetValue("{e2bf9676-5f8f-435c-97eb-11607a5bedf7}");
                if (data == null)
                {
                    if (FlagsHelper.IsSet(MasterSettings.DisableModernSharing, GeneralSettings.MasterOptions))
                    {
                        key.SetValue("{e2bf9676-5f8f-435c-97eb-11607a5bedf7}", "");
                        using (var session = new RestartManagerSession())
                        {
                            // Every running explorer process is registered, shut down and
                            // restarted through the Restart Manager, so the changed
                            // blocked-extension value takes effect. Any exception in this block is
                            // swallowed and startup continues.
                            session.RegisterProcess(Process.GetProcessesByName("explorer"));
                            session.Shutdown(RestartManagerSession.ShutdownType.Normal);
                            session.Restart();
                        }
                        log.Entry(39767, EventLogEntryType.Information, true);
                    }
                }
                else if (data == "")
                {
                    if (!FlagsHelper.IsSet(MasterSettings.DisableModernSharing, GeneralSettings.MasterOptions))
                    {
                        key.DeleteValue("{e2bf9676-5f8f-435c-97eb-11607a5bedf7}");
                        using (var session = new RestartManagerSession())
                        {
                            session.RegisterProcess(Process.GetProcessesByName("explorer"));
                            session.Shutdown(RestartManagerSession.ShutdownType.Normal);
                            session.Restart();
                        }
                        log.Entry(39768, EventLogEntryType.Information, true);
                    }
                }
                key.Close();
                localKey.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                // Sync client detection runs only for a positive setting. Every reported sync
                // folder is logged as a warning before the match is made.
                if (GeneralSettings.SyncClientDetectionInt > 0)
                {
                    SyncClientDetection.CopyDLL();
                    OdSyncStatusWS odapp = new OdSyncStatusWS();
                    List<SyncClientDetectionStatusDetail> sclist = new List<SyncClientDetectionStatusDetail>();
                    StatusDetailCollection scStatus = odapp.GetStatus();
                    foreach (var item in scStatus)
                    {
                        log.Entry(39563, EventLogEntryType.Warning, true, $" {item.LocalPath} ( {item.ServiceType} )");
                        sclist.Add(item);
                    }

                    var sc = sclist.FirstOrDefault(c => !string.IsNullOrEmpty(c.ServiceType) && (c.ServiceType).ToLowerInvariant().Contains("business")
                        && !string.IsNullOrEmpty(c.LocalPath) && (c.LocalPath).ToLowerInvariant().Contains("onedrive"));

                    if (sc != null)
                    {
                        // The override option is set only when a match was found, by casting the
                        // stored integer to the enum.
                        GeneralSettings.SyncClientDetectionOptions = (SyncClientOverrideOptions)GeneralSettings.SyncClientDetectionInt;
                        GeneralSettings.SyncClientDetails = sc;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception sx)
            {
                log.Entry(39564, EventLogEntryType.Error, false, $" {sx}");
            }

            // Authenticate/DriveMapper
            try
            {
                // The first pass maps only what the local cache holds. The blocking authentication
                // refresh then decides whether the run can go on. A false IsAuthenticated throws
                // into the catch at the end, which reports an authentication stop instead of a
                // general error.
                AzureEnvironments.GetAzureADLoginEndPoint(CommandLineParameters.AzureEnvironment);
                MappingHandler.ProcessMappings(CacheRetrieval.CheckLocal);

                // Run a quick check to see if the user needs to re-authenticate
                MsalAuthManager.RefreshAuthentication().GetAwaiter().GetResult();

                // Check auth has happened
                if (!UserDetails.IsAuthenticated) throw new Exception("Unable to authenticate");

                App.ShowBubble(Resource.Bubble_Mapping, NotificationTypes.Information, System.Windows.Forms.ToolTipIcon.Info, null, 2);

                // Custom Drive settings process
                if ((GeneralSettings.CustomDriveSettings != CustomDriveSettings.None))
                {
                    // This code is Advanced please only use if you know what you are doing
                    if (GeneralSettings.MasterOptions.HasFlag(MasterSettings.AllowCustomDrive))
                    {
                        // Custom drives need three things: a CustomDriveSettings value other than
                        // None, the AllowCustomDrive flag in MasterOptions, and a true result from
                        // notifyOnAdvancedAppId.
                        if (MappingHandler.notifyOnAdvancedAppId())
                        {
                            // Automatic setting access for customdrives
                            List<CustomListViewData> cldata = MappingHandler.getCustomDrives();

                            if (cldata != null && cldata.Count > 0)
                            {
                                foreach (CustomListViewData cd in cldata)
                                {
                                    // Each custom drive becomes a raw entry with its fields joined
                                    // by "[|]". Example: drive X, a site URL and the name Docs
                                    // give "X[|]<url>[|]Docs[|]CustomDrive". A null friendly name
                                    // leaves that field empty.
                                    string val = $"{cd.Drive}[|]{cd.WebUrl}[|]{cd?.FriendlyName}[|]CustomDrive";

                                    // Add/Insert all the custom sites and drives
                                    if (UserDetails.RawMappedDrives == null) UserDetails.RawMappedDrives = new List<RawDrive>();
                                    UserDetails.RawMappedDrives.Add(new RawDrive(val));

                                }
                                if (GeneralSettings.SequentialDriveLetters != null && GeneralSettings.SequentialDriveLetters.Count > 0)
                                {
                                    log.Entry(39769, EventLogEntryType.Information, true);
                                    LicenceHandler.DriveAvailabilityCheck();
                                }
                            }

                            // Get Custom Site Root
                            try
                            {
                                var tenant = OneDriveHandler.GetTenant().GetAwaiter().GetResult();
                                // Parse the Root site and set here
                                var into = "https://" + tenant.Split('.')[0] + "." + AzureEndpoints.SharePointDefaultEndpoint.Host + "/[customprep]";
                                string val = $"A[|]{into}[|][|]CustomDrive";
                                // Stage the root into the mapping list
                                if (UserDetails.RawMappedDrives == null) UserDetails.RawMappedDrives = new List<RawDrive>();
                                UserDetails.RawMappedDrives.Add(new RawDrive(val));
                            }
                            catch (Exception)
                            {
                                log.Entry(39708, EventLogEntryType.Warning, true, "");
                            }

                            // The mappings are processed again and authentication refreshed again,
                            // so the custom entries added above are picked up from the cache.
                            MappingHandler.ProcessMappings(CacheRetrieval.CheckLocal);
                            // Run a quick check to see if the user needs to re-authenticate
                            MsalAuthManager.RefreshAuthentication().GetAwaiter().GetResult();
                        }
                    }
                    else
                    {
                        log.Entry(99922, EventLogEntryType.Error, false,
                        "To continue to use custom drive you are required to have 33554432 in the GeneralSettings.MasterOptions bitmask.");
                    }
                }

                // Try the drives from the license and add to allmappings
                MappingHandler.ProcessMappings(CacheRetrieval.AllDrives);

                // Add All drives Session Handler
                if (!TimerControls.SessionHandler(false, false, true)) TimerControls.SessionHandler(true, false, true);

                // Get the Urls
                List<MappingDataGeneric> buildListMappings = MappingDataList.AllMappings.Where(d => d.driveStatus == DriveStatus.BuildList).ToList();
                if ((buildListMappings != null) && (buildListMappings.Count() > 0))
                {
                    App.ShowBubble(Resource.Bubble_GettingSP, NotificationTypes.Information, System.Windows.Forms.ToolTipIcon.Info, null, 10);

                    foreach (MappingDataGeneric item in buildListMappings)
                    {
                        Messages.CurrentMsg = Resource.MessagesCurrentMsg2 + " " + item.driveLetter;
                        string[] data = null;
                        // For a folder mapping, "CreateAsFolder" is inserted at index 3, which
                        // moves the custom-drive flag from index 3 to index 4. DrivePrep therefore
                        // receives four or five elements.
                        if (!item.createAsFolder)
                            data = new string[] { item.driveLetter, item.primaryWebUrl?.ToString(), item.driveLabel, item.isCustomDrive.ToString() };
                        else
                            data = new string[] { item.driveLetter, item.primaryWebUrl?.ToString(), item.driveLabel, "CreateAsFolder", item.isCustomDrive.ToString() };

                        MappingHandler.DrivePrep(data, CacheRetrieval.SpDoAll, item.lanlalorId);
                    }
                    // Refresh the mapped drives
                    if (!TimerControls.SessionHandler(false, true, true)) TimerControls.SessionHandler(true, true, true);
                }

                // If there are valid changes => set globals and start all the timers
                if (MappingDataList.AllMappings.Any(d => d?.successfullyMapped ?? false))
                {
                    ProcessIcons.isStopped = true;
                    App.ShowBubble(Resource.Bubble_AllDrives, NotificationTypes.Information, System.Windows.Forms.ToolTipIcon.None, null, 3);
                    SessionTimerStart();
                    driveListRebuildTimerStart();

                    if (GeneralSettings.FileWatcher)
                    {
                        log.Entry(39770, EventLogEntryType.Information, true);
                        try
                        {
                            // The watcher calls OnFileCreated with 5000 passed as its second
                            // argument. A false result logs the watcher's LastError, and an
                            // exception is logged without stopping startup.
                            if (!App.FileWatcher.Start(OnFileCreated, 5000))
                                log.Entry(39771, EventLogEntryType.Error, false, $" {App.FileWatcher.LastError}");
                        }
                        catch (Exception fwx)
                        {
                            log.Entry(39772, EventLogEntryType.Error, false, $" {fwx.Message}");
                        }
                    }
                }
                else
                {
                    App.ShowBubble(Resource.Bubble_NoDrives, NotificationTypes.Information, System.Windows.Forms.ToolTipIcon.None, null, 3);
                }

                // Refresh Documents & Desktop
                FolderRedirection.Action();
                // IsRefresh is cleared only on the success path, so a failed run leaves it set for
                // the next one.
                GeneralSettings.IsRefresh = false;
            }
            catch (ThreadAbortException)
            {
                log.Entry(39305, EventLogEntryType.Error, true);
            }
            catch (Exception df)
            {
                // An unauthenticated state gets a user-facing stop. Any other failure is logged
                // and marks the tray icon as errored.
                if (!UserDetails.IsAuthenticated)
                    App.Stop(Resource.stop_1029, NotificationTypes.Authentication, 1);
                else
                {
                    log.Entry(30402, EventLogEntryType.Error, false, $" {df}");
                    ProcessIcons.showError = true;
                }
            }

            // These three flags are set after the mapping block whether it succeeded or not. The
            // earlier gates return before reaching them.
            MappingHandler.MapAllIsInProcess = false;
            ProcessIcons.isStopped = true;
            ProcessIcons.showDriveDetails = true;
        }

        #region Support Methods
        /// <summary>
        /// Called at startup and again on every rebuild tick, so the brake-mode result is re-read
        /// each time. The new interval is stored, but the running rebuild timer keeps the Interval
        /// it was given when started.
        /// </summary>
        public static void ApplyRefreshMode()
        {
            bool brakemode = StartupSettings.BrakeModeDetection();
            log.Entry(11111, EventLogEntryType.Information, false, $"Brake mode is {brakemode}");

            // Set normal mode first
            int refreshtimer = 220;
            int cacheredecide = 25;
            GeneralSettings.HttpMaxRetries = 10;       // Calls will retry a set number of times
            GeneralSettings.ConcurrentHttpRequests = 5;  // Limits how many calls the program will issue at once
            GeneralSettings.ConcurrentHttpRequestDelayInMs = 50;  // Sets delay between the load of calls being applied

            if (brakemode)
            {
                refreshtimer = 650;
                cacheredecide = 72;
                GeneralSettings.HttpMaxRetries = 5;       // Calls will retry a set number of times
                GeneralSettings.ConcurrentHttpRequests = 1;  // Limits how many calls the program will issue at once
                GeneralSettings.ConcurrentHttpRequestDelayInMs = 200;  // Sets delay between the load of calls being applied

            }
            UserDetails.RebuildInterval = RebuildInterval(refreshtimer);
            GeneralSettings.CacheRebuildLimitInMin = cacheredecide * 60;
        }
        /// <summary>
        /// Adds a random 0 to 114 to the base, so clients sharing a setting spread their rebuilds.
        /// Example: 220 plus a draw of 40 gives 260 minutes.
        /// </summary>
        private static int RebuildInterval(int res)
        {
            Random rand = new Random();
            res = res + rand.Next(115);
            return res;
        }
        /// <summary>
        /// Acts only when the service is not running. It starts the service and waits up to 5
        /// seconds. WaitForStatus throws a timeout exception if the status is not reached, and that
        /// exception reaches the caller's catch.
        /// </summary>
        private static void WebClientServiceHandler()
        {
            using (ServiceController sc = new ServiceController("WebClient"))
            {
                bool started = false;
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    WebClientStarter.startService();
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
                    started = true;
                }
                if (started)
                {
                    // A new controller is used because ServiceController caches the status it
                    // read. A second check on the same instance could report stale data.
                    using (ServiceController sc2 = new ServiceController("WebClient"))
                    {
                        if (sc2.Status != ServiceControllerStatus.Running)
                        {
                            log.Entry(34106, EventLogEntryType.Error);
                            App.Stop(Resource.stop_1030, NotificationTypes.Error, 30);
                            throw new Exception();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the file-watcher service is running. A service that is not
        /// installed makes Status throw, which the caller logs.
        /// </summary>
        private static bool FileWatcherServiceHandler()
        {
            using (ServiceController sc = new ServiceController("CDMFileWatcher"))
            {
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }
            return false;
        }

        private static void SessionTimerStart()
        {
            log.Entry(39306, EventLogEntryType.Information, true, $"{GeneralSettings.SessionRefreshTimer}");
            // The handler is removed before it is added, so repeated starts never attach it twice.
            // The interval is SessionRefreshTimer in minutes, which defaults to 5.
            sessionTimer.Tick -= SessionTimer_Elapsed;
            sessionTimer.Tick += SessionTimer_Elapsed;
            sessionTimer.Interval = TimeSpan.FromMinutes(GeneralSettings.SessionRefreshTimer);
            sessionTimer.Start();
        }
        /// <summary>
        /// Does nothing after sign-out. Otherwise each tick starts a new STA thread, and unlike
        /// OnFileCreated it does not check whether the previous thread is still running.
        /// </summary>
        internal static void SessionTimer_Elapsed(object sender, EventArgs ea)
        {
            if (!UserDetails.SignedOut)
            {
                log.Entry(34030, EventLogEntryType.Information, true);
                sessionTimerThread = new System.Threading.Thread(() =>
                {
                    // If the call returns false, it is retried with its first argument set to
                    // true. The icon flag is then set whatever the result was.
                    if (!TimerControls.SessionHandler()) TimerControls.SessionHandler(true);
                    ProcessIcons.isStopped = true;
                });

                sessionTimerThread.SetApartmentState(ApartmentState.STA);
                sessionTimerThread.Start();
            }
        }

        /// <summary>
        /// Besides scheduling the ticks, this runs an initial rebuild straight away, so the first
        /// refresh does not wait a full interval.
        /// </summary>
        private static void driveListRebuildTimerStart()
        {
            log.Entry(39512, EventLogEntryType.Information, true, $"{UserDetails.RebuildInterval} minutes");
            driveListRebuildTimer.Tick -= driveListRebuildTimer_Elapsed;
            driveListRebuildTimer.Tick += driveListRebuildTimer_Elapsed;
            driveListRebuildTimer.Interval = TimeSpan.FromMinutes(UserDetails.RebuildInterval);
            driveListRebuildTimer.Start();
            rebuilderThread(true);
        }
        /// <summary>
        /// Runs on the dispatcher thread. It re-applies the refresh mode before starting the
        /// non-initial rebuild thread.
        /// </summary>
        internal static void driveListRebuildTimer_Elapsed(object sender, EventArgs ea)
        {
            // Apply Changes to refresh mode
            ApplyRefreshMode();
            // Start thread and pass the result back
            rebuilderThread(false);
        }

        /// <summary>
        /// Holds the last refresh thread so that OnFileCreated can drop calls that arrive while a
        /// refresh is still running.
        /// </summary>
        private static System.Threading.Thread fileWatcherRefreshThread;
        private static void OnFileCreated()
        {
            // Calls made while a refresh is running return at once, so a burst of notifications
            // produces a single refresh.
            if (fileWatcherRefreshThread?.IsAlive ?? false) return;
            fileWatcherRefreshThread = new System.Threading.Thread(() =>
            {
                if (!string.IsNullOrEmpty(UserDetails.FolderRedirectionDesktop))
                    FolderRedirection.FolderRefresh(UserDetails.FolderRedirectionDesktopPath);

                try
                {
                    // The Shell object is created from its CLSID and its Windows collection
                    // enumerated on this STA thread. Any COM or path error is swallowed.
                    Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
                    foreach (SHDocVw.InternetExplorer window in shell.Windows())
                    {
                        if (!string.IsNullOrEmpty(window?.LocationURL))
                        {
                            var path = Path.GetFullPath(window.LocationURL.Replace("file:///", ""));
                            if (MappingDataList.AllMappings.Any(x => x.driveLetter == $"{path[0]}"))
                                FolderRedirection.FolderRefresh(path);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            fileWatcherRefreshThread.SetApartmentState(ApartmentState.STA);
            fileWatcherRefreshThread.Start();
        }

        /// <summary>
        /// Does nothing after sign-out. The new STA thread blocks on the task-pool run of
        /// driveListRebuild until it finishes, then sets the icon flag. initialRebuild is true only
        /// for the call made when the timer starts.
        /// </summary>
        internal static void rebuilderThread(bool initialRebuild)
        {
            if (!UserDetails.SignedOut)
            {
                log.Entry(34030, EventLogEntryType.Information, true);
                driveListRebuildTimerThread = new System.Threading.Thread(delegate ()
                {
                    Task.Run(() => TimerControls.driveListRebuild(initialRebuild)).ConfigureAwait(false).GetAwaiter().GetResult();
                    ProcessIcons.isStopped = true;
                });

                driveListRebuildTimerThread.SetApartmentState(ApartmentState.STA);
                driveListRebuildTimerThread.Start();
            }
        }
        #endregion
    }

}
