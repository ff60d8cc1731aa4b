/*
 * Builds the program's right-click menu from the static state held in GeneralSettings,
 * UserDetails, MappingHandler and MappingDataList, and handles the clicks on its items. Create
 * reads that state afresh on every call, so labels such as the logging status or the drive list
 * stay as they were until the menu is built again. The logging items change settings in memory, or
 * change the MasterSettings registry value under the current user. Each then calls
 * SetCoAuthLogDetails, which copies the logging choice into a CoAuthSettings subkey. Static loaded
 * flags stop a second copy of a dialog from opening, and the sign-in, refresh and manage items
 * hand control back to App.Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using LANLALOR.CDM.Models;
using FENDAVIO.Extensions;
using FENDAVIO.Helper;
using FENDAVIO.Helper.MSAL;
using Microsoft.Win32;
using Application = System.Windows.Application;

namespace FENDAVIO
{
    /// <summary>
    /// Every field is static, so the open form references and the loaded flags are shared by all
    /// instances. Item is a scratch field that Create reuses for each top-level entry, so after
    /// Create returns it holds the last item added.
    /// </summary>
    public class ContextMenus
    {
        /// <summary>
        /// Kept so that a later click can call Activate on the open form instead of building a new
        /// one.
        /// </summary>
        public static FRM_About AboutForm;
        public static ManageMyDrives ManageDriveForm;
        public static AuthenticateADAL AuthenticateADALForm;
        /// <summary>
        /// IsAboutLoaded, IsAuthenticateLoaded and IsManageMyDrives are set just before their
        /// dialog is shown and cleared once it returns.
        /// </summary>
        public static bool IsAboutLoaded, IsAuthenticateLoaded, IsAddNewDrive, IsManageMyDrives, PreviouslyRun;
        public static ToolStripMenuItem Item;

        [DllImport(@"wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetCookieEx(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        [DllImport(@"wininet.dll", SetLastError = true)]
        private static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName,
            StringBuilder lpszCookieData, ref int lpdwSize);

        /// <summary>
        /// Returns a new ContextMenuStrip each time. The top-level order is: trial banner, logging
        /// submenu, processing status, problem and delete-cache items, drives submenu, manage,
        /// licence, authentication, sign-out, about, language and exit. showHiddenMenu adds the
        /// logging submenu (unless DisableUserLogMenu is set) and the delete-cache item.
        /// </summary>
        public ContextMenuStrip Create(bool showHiddenMenu)
        {
            var finalMenu = new ContextMenuStrip();

            // The trial banner is disabled, so it only shows text and cannot be clicked.
            if (GeneralSettings.IsTrial)
            {
                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menue_Trial,
                    Enabled = false
                };
                finalMenu.Items.Add(Item);

                var separator = new ToolStripSeparator();
                finalMenu.Items.Add(separator);
            }

            if (showHiddenMenu && !FlagsHelper.IsSet(MasterSettings.DisableUserLogMenu, GeneralSettings.MasterOptions))
            {

                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menu_Logging,
                    Enabled = true
                };

                // This gives three results. Verbose on, a log path set and auth info off gives
                // safe. The same with auth info on gives sensitive. Anything else gives none, for
                // example Verbose true with an empty WriteLogToFile.
                var loggingStatus = GeneralSettings.Verbose && !String.IsNullOrEmpty(GeneralSettings.WriteLogToFile) && !GeneralSettings.IncludeAuthInfoInLogs
                            ? Language.Resource.Menu_SafeLoggingEnabled
                            : GeneralSettings.Verbose && !String.IsNullOrEmpty(GeneralSettings.WriteLogToFile) && GeneralSettings.IncludeAuthInfoInLogs
                              ? Language.Resource.Menu_SensitiveLoggingEnabled
                              : Language.Resource.Menu_NoLoggingEnabled;

                var currentLoggingStatus = new ToolStripMenuItem
                {
                    Text = loggingStatus,
                    Enabled = false
                };

                Item.DropDownItems.Add(currentLoggingStatus);
                var separator = new ToolStripSeparator();
                Item.DropDownItems.Add(separator);
                string verboseKey, writeKey, authLogKey;
                bool isHKLM;
                // Of the four outputs only isHKLM is used below. It is true when at least one of
                // the three values was empty under the current user and was found under the local
                // machine key instead.
                GetLogInfoFromReg(out verboseKey, out writeKey, out authLogKey, out isHKLM);

                // The session items change only the in-memory settings, so they last for this run
                // only. The future items further down write to the registry instead.
                if (GeneralSettings.Verbose && !String.IsNullOrEmpty(GeneralSettings.WriteLogToFile))
                {
                    var disableSessionLogging = new ToolStripMenuItem { Text = Language.Resource.Menu_DisableSession };
                    disableSessionLogging.Click += (sender, eventArgs) =>
                    {
                        // Verbose must be cleared before SetCoAuthLogDetails runs, because that
                        // method reads the parent folder of WriteLogToFile only while Verbose is
                        // true, and WriteLogToFile is null by then.
                        GeneralSettings.Verbose = false;
                        GeneralSettings.WriteLogToFile = null;
                        SetCoAuthLogDetails();
                    };
                    Item.DropDownItems.Add(disableSessionLogging);
                }
                else
                {
                    var enableSessionLogging = new ToolStripMenuItem() { Text = Language.Resource.Menu_EnableSession };
                    enableSessionLogging.Click += (sender, eventArgs) =>
                    {
                        GeneralSettings.Verbose = true;
                        // When no path is configured, the default file name is built under
                        // defaultLogPath. A configured path is kept, with its environment
                        // variables expanded; ExpandEnvironmentVariables leaves unknown %NAME%
                        // tokens as they are.
                        var writeLogToFile = GeneralSettings.defaultLogPath + @"\CDMLog-%DATE%.txt";
                        GeneralSettings.WriteLogToFile = String.IsNullOrEmpty(GeneralSettings.WriteLogToFile)
                        ? writeLogToFile
                        : Environment.ExpandEnvironmentVariables(GeneralSettings.WriteLogToFile);
                        SetCoAuthLogDetails();
                    };
                    Item.DropDownItems.Add(enableSessionLogging);
                }

                // Offers "disable future" when the user status is not Disabled, the values are
                // per-user and the VerboseLogging bit is set, or whenever the status is explicitly
                // Enabled.
                if ((UserDetails.UserLogStatus != UserLogStatuses.Disabed && !isHKLM && FlagsHelper.IsSet(MasterSettings.VerboseLogging, GeneralSettings.MasterOptions))
                || UserDetails.UserLogStatus == UserLogStatuses.Enabled)
                {
                    var disableFutureLogging = new ToolStripMenuItem() { Text = Language.Resource.Menu_DisableFuture };
                    disableFutureLogging.Click += (sender, eventArgs) =>
                    {
                        try
                        {
                            // The key is opened writable so that the changed flag set can be
                            // stored. It is written as the integer value of the flags, as a
                            // string.
                            var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper", RegistryKeyPermissionCheck.ReadWriteSubTree);
                            var master = GeneralSettings.MasterOptions;
                            // Clearing the VerboseLogging bit is what this item does. The enable
                            // branch below sets the same bit instead.
                            FlagsHelper.Unset(MasterSettings.VerboseLogging, ref master);
                            key.SetValue("MasterSettings", $"{(int)master}");
                            // The status is also changed in memory, so the next Create shows the
                            // enable item. Here Disabed fails the first test and the second test,
                            // so the else branch is chosen.
                            UserDetails.UserLogStatus = UserLogStatuses.Disabed;
                            SetCoAuthLogDetails();
                        }
                        catch (Exception)
                        { }
                    };
                    Item.DropDownItems.Add(disableFutureLogging);
                }
                else
                {
                    var enableFutureLogging = new ToolStripMenuItem() { Text = Language.Resource.Menu_EnableFuture };
                    enableFutureLogging.Click += (sender, eventArgs) =>
                    {
                        try
                        {
                            var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper", RegistryKeyPermissionCheck.ReadWriteSubTree);
                            var master = GeneralSettings.MasterOptions;
                            // Setting the bit and then the Enabled status makes the next Create
                            // offer the disable item, because the Enabled test alone satisfies the
                            // condition, whatever isHKLM is.
                            FlagsHelper.Set(MasterSettings.VerboseLogging, ref master);
                            key.SetValue("MasterSettings", $"{(int)master}");
                            UserDetails.UserLogStatus = UserLogStatuses.Enabled;
                            SetCoAuthLogDetails();
                        }
                        catch (Exception)
                        { }
                    };
                    Item.DropDownItems.Add(enableFutureLogging);
                }


                // Auth logging counts as on only when session logging is also fully on. Otherwise
                // the enable item is shown, and clicking it also turns on Verbose and sets a log
                // path.
                if (GeneralSettings.Verbose && !String.IsNullOrEmpty(GeneralSettings.WriteLogToFile) && GeneralSettings.IncludeAuthInfoInLogs)
                {
                    var disableAuthSessionLogging = new ToolStripMenuItem() { Text = Language.Resource.Menu_DisableAuthSession };
                    disableAuthSessionLogging.Click += (sender, eventArgs) =>
                    {
                        GeneralSettings.IncludeAuthInfoInLogs = false;
                        SetCoAuthLogDetails();
                    };
                    Item.DropDownItems.Add(disableAuthSessionLogging);
                }
                else
                {
                    var enableAuthSessionLogging = new ToolStripMenuItem() { Text = Language.Resource.Menu_EnableAuthSession };
                    enableAuthSessionLogging.Click += (sender, eventArgs) =>
                    {
                        GeneralSettings.Verbose = true;
                        // This default name embeds the current date, formatted M_d_yyyy, so month
                        // and day have no leading zeros. As with session logging, an existing
                        // configured path takes precedence.
                        var writeLogToFile = GeneralSettings.defaultLogPath + @"\CDMLog-" + DateTime.Now.ToString("M_d_yyyy") + ".txt";
                        GeneralSettings.WriteLogToFile = String.IsNullOrEmpty(GeneralSettings.WriteLogToFile)
                        ? writeLogToFile
                        : Environment.ExpandEnvironmentVariables(GeneralSettings.WriteLogToFile);
                        GeneralSettings.IncludeAuthInfoInLogs = true;
                        SetCoAuthLogDetails();
                    };
                    Item.DropDownItems.Add(enableAuthSessionLogging);
                }

                // Offered whenever a log path is set, even when Verbose is off.
                if (!String.IsNullOrEmpty(GeneralSettings.WriteLogToFile))
                {
                    var openLogsAtTail = new ToolStripMenuItem() { Text = Language.Resource.Menu_OpenLog };
                    openLogsAtTail.Click += (sender, eventArgs) =>
                    {
                        try
                        {
                            // Process.Start on a directory path opens the folder that holds the
                            // log in the shell, not the file itself. Any exception, such as a
                            // missing folder, is ignored.
                            Process.Start(Path.GetDirectoryName(GeneralSettings.WriteLogToFile));
                            SetCoAuthLogDetails();
                        }
                        catch
                        { }
                    };
                    Item.DropDownItems.Add(openLogsAtTail);
                }

                finalMenu.Items.Add(Item);

                var separatorBelow = new ToolStripSeparator();
                finalMenu.Items.Add(separatorBelow);
            }
            // processing disables the manage, refresh, authenticate and sign-out items further
            // down, and skips the problem and delete-cache items.
            bool processing = false;
            // mappingThread may be null before any worker thread has started. The null-conditional treats that
            // as not alive.
            if ((MainWindow.mappingThread?.IsAlive ?? false) || MappingHandler.MapAllIsInProcess || MappingHandler.DriveRebuildIsInProcess)
            {
                // The same refresh image is used for both cases; the text says rebuilding only
                // while a drive rebuild is running, and general processing otherwise.
                Item = new ToolStripMenuItem
                {
                    Image = Properties.Resources.refresh,
                    Text = MappingHandler.DriveRebuildIsInProcess ? Language.Resource.Menu_DriveRebuilding : Language.Resource.Menu_Processing
                };
                finalMenu.Items.Add(Item);

                var separator = new ToolStripSeparator();
                finalMenu.Items.Add(separator);
                processing = true;
            }

            if (!processing)
            {
                // Shown only when no mapping work is running, so auto-heal cannot be started in
                // the middle of a mapping pass.
                if (UserDetails.AuthProblemDetected)
                {
                    Item = new ToolStripMenuItem
                    {
                        Image = Properties.Resources._alert,
                        Text = Language.Resource.Menu_ProblemDetected
                    };
                    ToolStripMenuItem item;
                    item = new ToolStripMenuItem { Text = Language.Resource.Menu_AutoHeal };
                    item.Click += AutoHeal_Click;
                    Item.DropDownItems.Add(item);
                    finalMenu.Items.Add(Item);

                    var separator = new ToolStripSeparator();
                    finalMenu.Items.Add(separator);
                }

                if (showHiddenMenu)
                {
                    Item = new ToolStripMenuItem
                    {
                        Image = Properties.Resources.refresh,
                        Text = Language.Resource.Menu_DeleteCache
                    };
                    finalMenu.Items.Add(Item);

                    // Each cache path is deleted on its own thread-pool task. The click returns at
                    // once without waiting, and the six deletions can run at the same time and
                    // finish in any order.
                    Item.Click += (sender, eventArgs) =>
                    {
                        Task.Run(() => OneDriveHandler.DeleteMyCacheOD(GeneralSettings.myShortcutConfigPath).ConfigureAwait(true).GetAwaiter().GetResult());
                        Task.Run(() => OneDriveHandler.DeleteMyCacheOD(GeneralSettings.myFullConvergeConfigPath).ConfigureAwait(true).GetAwaiter().GetResult());
                        Task.Run(() => OneDriveHandler.DeleteMyCacheOD(GeneralSettings.mySPConvergeConfigPath).ConfigureAwait(true).GetAwaiter().GetResult());
                        Task.Run(() => OneDriveHandler.DeleteMyCacheOD(GeneralSettings.myMSTeamsConfigPath).ConfigureAwait(true).GetAwaiter().GetResult());
                        Task.Run(() => OneDriveHandler.DeleteMyCacheOD(GeneralSettings.mySPSiteByNameConfigPath).ConfigureAwait(true).GetAwaiter().GetResult());
                        Task.Run(() => OneDriveHandler.DeleteMyCacheOD(GeneralSettings.mySPSitesConfigPath).ConfigureAwait(true).GetAwaiter().GetResult());
                    };

                    var separator = new ToolStripSeparator();
                    finalMenu.Items.Add(separator);
                }
            }

            // The drives submenu is filled before the code knows whether it will be added to the
            // menu at all.
            Item = new ToolStripMenuItem
            {
                Text = Language.Resource.Menue_CloudDrives,
                Image = Properties.Resources._drives,
            };

            int mappingCount = 0;
            try
            {
                // A mapping gets an entry only when its drive root exists on disk and it is marked
                // successfullyMapped. For example, driveLetter Z gives the root Z:\.
                foreach (var mapping in MappingDataList.AllMappings)
                {
                    var DriveLetter = mapping.driveLetter + @":\";
                    var DriveLabel = mapping.driveLabel;
                    if (Directory.Exists(DriveLetter) && mapping.successfullyMapped)
                    {
                        // Folder mappings open a subfolder under the drive root, named by the
                        // label after SanitiseForFolder and Trim. For example, the label Docs on Z
                        // opens Z:\Docs if sanitising leaves it unchanged.
                        if (mapping.createAsFolder)
                        {
                            var subItem = new ToolStripMenuItem
                            {
                                Text = Language.Resource.Menue_Open + " " + DriveLabel + " (" + DriveLetter + DriveLabel.SanitiseForFolder().Trim() + ")"
                            };
                            // The lambda captures the loop's own DriveLetter and DriveLabel
                            // locals, so each entry opens its own path and not the last one in the
                            // list.
                            subItem.Click += (sender, eventArgs) =>
                            {
                                Process.Start(DriveLetter + DriveLabel.SanitiseForFolder().Trim());
                            };
                            Item.DropDownItems.Add(subItem);
                            mappingCount++;
                        }
                        else
                        {
                            var subItem = new ToolStripMenuItem
                            {
                                Text = Language.Resource.Menue_Open + " " + DriveLabel + " (" + DriveLetter + ")"
                            };
                            subItem.Click += (sender, eventArgs) =>
                            {
                                Process.Start(DriveLetter);
                            };
                            Item.DropDownItems.Add(subItem);
                            mappingCount++;
                        }
                    }
                }
            }
            catch (Exception)
            { }
            ProcessIcons._driveCount = UserDetails.driveCount;
            // The submenu is added when both the user's drive count and the mapping list are
            // non-zero, even if no entry passed the existence check. The disabled no-drives item
            // appears only for an authenticated user whose loop added no entries.
            if (UserDetails.driveCount > 0
                && MappingDataList.AllMappings.Count > 0)
            {
                finalMenu.Items.Add(Item);

                var separator = new ToolStripSeparator();
                finalMenu.Items.Add(separator);
            }
            else
            {
                if (UserDetails.IsAuthenticated && mappingCount == 0)
                {
                    CdmLogger.Log.Entry(30326, EventLogEntryType.Information, true, null);
                    Item = new ToolStripMenuItem
                    {
                        Image = Properties.Resources._0drives,
                        Text = Language.Resource.Menue_noDrives,
                        Enabled = false
                    };
                    finalMenu.Items.Add(Item);

                    var separator = new ToolStripSeparator();
                    finalMenu.Items.Add(separator);
                }
            }

            // ManageMyDrivesOffered needs a custom drive setting, the EnableManageMyDrives bit, an
            // authenticated user and a matching Azure app id, all together.
            if (ManageMyDrivesOffered)
            {
                Item = new ToolStripMenuItem
                {
                    Image = Properties.Resources._manage,
                    Text = Language.Resource.Menue_Manage
                };
                if (processing)
                    Item.Enabled = false;
                Item.Click += ManageMyDrives_Click;
                finalMenu.Items.Add(Item);
            }

            // When the licence string is null or empty, an alert item is shown that opens the same
            // About form as the About item.
            if (String.IsNullOrEmpty(GeneralSettings.Licence))
            {
                Item = new ToolStripMenuItem
                {
                    Image = Properties.Resources._alert,
                    Text = Language.Resource.Menue_LicenceK
                };
                Item.Click += About_Click;
                finalMenu.Items.Add(Item);
            }

            // A signed-in user gets a disabled status line and a refresh item. Otherwise an
            // authenticate item is shown in their place.
            if (UserDetails.IsAuthenticated)
            {
                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menue_Authenticated,
                    Image = Properties.Resources._authenticate,
                    Enabled = false
                };
                finalMenu.Items.Add(Item);

                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menu_Refresh,
                    Image = Properties.Resources._update,
                };
                Item.Click += Refresh_Click;
                if (processing)
                    Item.Enabled = false;
                finalMenu.Items.Add(Item);
            }
            else
            {
                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menue_Authenticate,
                    Image = Properties.Resources._authenticate,
                };
                Item.Click += Authenticate_Click;
                if (processing)
                    Item.Enabled = false;
                finalMenu.Items.Add(Item);
            }

            var separatorAbovePanel1 = new ToolStripSeparator();
            finalMenu.Items.Add(separatorAbovePanel1);

            if (UserDetails.IsAuthenticated)
            {
                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menue_signout,
                    Image = Properties.Resources._signOut,
                };
                Item.Click += Signout_Click;
                if (processing)
                    Item.Enabled = false;
                finalMenu.Items.Add(Item);
            }

            Item = new ToolStripMenuItem
            {
                Text = Language.Resource.Menue_About,
                Image = Properties.Resources._about,
            };
            Item.Click += About_Click;
            finalMenu.Items.Add(Item);

            // Each language item sets CurrentUICulture only on the thread that runs the click
            // handler. Only resource lookups made later on that thread change, so the labels
            // already built stay the same until Create runs again.
            if (FlagsHelper.IsSet(MasterSettings.AllowUsersLanguageSelection, GeneralSettings.MasterOptions))
            {
                var changeLanguage = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menue_Changelanguage,
                };

                var englishSelection = new ToolStripMenuItem
                {
                    Text = "English",
                };
                englishSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB");
                };
                changeLanguage.DropDownItems.Add(englishSelection);

                var dutchSelection = new ToolStripMenuItem
                {
                    Text = "Nederlands",
                };
                dutchSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("nl-NL");
                };
                changeLanguage.DropDownItems.Add(dutchSelection);

                var germanSelection = new ToolStripMenuItem
                {
                    Text = "Deutsch",
                };
                germanSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                };
                changeLanguage.DropDownItems.Add(germanSelection);

                var italianSelection = new ToolStripMenuItem
                {
                    Text = "Italiano",
                };
                italianSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
                };
                changeLanguage.DropDownItems.Add(italianSelection);

                var spanishSelection = new ToolStripMenuItem
                {
                    Text = "Español",
                };
                spanishSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-ES");
                };
                changeLanguage.DropDownItems.Add(spanishSelection);

                var frenchSelection = new ToolStripMenuItem
                {
                    Text = "Français",
                };
                frenchSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fr-FR");
                };
                changeLanguage.DropDownItems.Add(frenchSelection);

                var portugueseSelection = new ToolStripMenuItem
                {
                    Text = "Português",
                };
                portugueseSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
                };
                changeLanguage.DropDownItems.Add(portugueseSelection);

                var russianSelection = new ToolStripMenuItem
                {
                    Text = "Pусский",
                };
                russianSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
                };
                changeLanguage.DropDownItems.Add(russianSelection);

                var arabicSelection = new ToolStripMenuItem
                {
                    Text = "عربى",
                };
                arabicSelection.Click += (sender, eventArgs) =>
                {
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ar-AE");
                };
                changeLanguage.DropDownItems.Add(arabicSelection);

                finalMenu.Items.Add(changeLanguage);
            }

            // The exit item is left out entirely when NoUserExit is set.
            if (!FlagsHelper.IsSet(MasterSettings.NoUserExit, GeneralSettings.MasterOptions))
            {
                Item = new ToolStripMenuItem
                {
                    Text = Language.Resource.Menue_Exit,
                    Image = Properties.Resources._exit,
                };
                Item.Click += Exit_Click;
                finalMenu.Items.Add(Item);
            }
            return finalMenu;
        }

        /// <summary>
        /// Each of the three values is read from the current user first. The local machine key is
        /// tried only when the user value is null or empty, and isHKLM ends true if any value came
        /// from there. On 64-bit Windows the machine hive is read through the 64-bit view and the
        /// user hive through the default view; on 32-bit both use the 32-bit view. The
        /// null-conditional yields null when the subkey is missing.
        /// </summary>
        private static void GetLogInfoFromReg(out string verboseRegKey, out string writeLogToFileRegKey, out string includeAuthInfoInLogsRegKey, out bool isHKLM)
        {
            RegistryKey keyLm, key;

            if (Environment.Is64BitOperatingSystem)
            {
                keyLm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            }
            else
            {
                keyLm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }
            isHKLM = false;
            verboseRegKey = (string)key.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper")
                        ?.GetValue("verbose");

            writeLogToFileRegKey = (string)key.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper")
                        ?.GetValue("WriteLogToFile");

            includeAuthInfoInLogsRegKey = (string)key.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper")
                        ?.GetValue("IncludeAuthInfoInLogs");

            if (string.IsNullOrEmpty(verboseRegKey))
            {
                verboseRegKey = (string)keyLm.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper")
                        ?.GetValue("verbose");
                if (!String.IsNullOrEmpty(verboseRegKey))
                    isHKLM = true;
            }

            if (string.IsNullOrEmpty(writeLogToFileRegKey))
            {
                writeLogToFileRegKey = (string)keyLm.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper")
                        ?.GetValue("WriteLogToFile");
                if (!String.IsNullOrEmpty(writeLogToFileRegKey))
                    isHKLM = true;
            }

            if (string.IsNullOrEmpty(includeAuthInfoInLogsRegKey))
            {
                includeAuthInfoInLogsRegKey = (string)keyLm.OpenSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper")
                        ?.GetValue("IncludeAuthInfoInLogs");
                if (!String.IsNullOrEmpty(includeAuthInfoInLogsRegKey))
                    isHKLM = true;
            }
        }

        /// <summary>
        /// Copies the in-memory logging settings into a CoAuthSettings subkey under the current
        /// user. Verbose is always written. WriteLogToFile and WriteToEventLog are written only
        /// while Verbose is true, so turning logging off leaves the earlier path values in place.
        /// </summary>
        private void SetCoAuthLogDetails()
        {
            RegistryKey key;

            if (Environment.Is64BitOperatingSystem)
            {
                key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            }
            else
            {
                key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }
            // CreateSubKey with writable true opens the subkey for writing, and creates it and any
            // missing parents first.
            var coAuthKey = key.CreateSubKey(@"SOFTWARE\TelmeMex\CloudDriveMapper\CoAuthSettings", true);

            // A bool passed to SetValue is stored as its string form, True or False.
            coAuthKey.SetValue(
                "Verbose", GeneralSettings.Verbose);

            if (GeneralSettings.Verbose)
            {
                // Takes the folder of the main log and uses a fixed name inside it. For example,
                // C:\Logs\CDMLog-x.txt gives C:\Logs\COMLog-%DATE%.txt. This needs WriteLogToFile
                // to be set whenever Verbose is true.
                coAuthKey.SetValue(
                    "WriteLogToFile", $@"{Directory.GetParent(GeneralSettings.WriteLogToFile)}\COMLog-%DATE%.txt");

                coAuthKey.SetValue(
                    "WriteToEventLog", $"{GeneralSettings.WriteLogToEventLog}");
            }
            coAuthKey.Close();
            key.Close();
        }

        /// <summary>
        /// The flag is checked again because the menu may have been built before the problem
        /// cleared. Saved cookies and IE data are removed first, so the refresh that follows starts
        /// without them.
        /// </summary>
        private void AutoHeal_Click(object sender, EventArgs e)
        {
            if (UserDetails.AuthProblemDetected)
            {
                CookieHandler.DeleteCookiesToDisk();
                TimerControls.ClearIESilently(1, null);
                Refresh_Click(sender, e);
            }
        }
        internal static bool ManageMyDrivesOffered =>
            GeneralSettings.CustomDriveSettings != CustomDriveSettings.None
            && FlagsHelper.IsSet(MasterSettings.EnableManageMyDrives, GeneralSettings.MasterOptions)
            && UserDetails.IsAuthenticated
            && GeneralSettings.AzureApp.AzureAppId == App.azureAppID;

        /// <summary>
        /// ShowDialog is modal, so IsManageMyDrives stays set until the dialog closes. The else
        /// branch runs only if the handler is entered again while the dialog is open. A true result
        /// restarts mapping with App.Start(null, false). An exception from the dialog is swallowed,
        /// and the flag is still cleared afterwards.
        /// </summary>
        internal static void ManageMyDrives_Click(object sender, EventArgs e)
        {
            if (!IsManageMyDrives)
            {
                IsManageMyDrives = true;
                ManageDriveForm = new ManageMyDrives();
                ManageDriveForm.Activate();
                try
                {
                    var dialogResult = ManageDriveForm.ShowDialog();
                    if (dialogResult != null && (bool)dialogResult)
                        App.Start(null, false);
                }
                catch { }
                IsManageMyDrives = false;
            }
            else
            {
                ManageDriveForm.Activate();
            }
        }

        private void Download_PreReqs(object sender, EventArgs e)
        { Process.Start("IExplore.exe", "http://downloads.example?dl=1001"); }

        /// <summary>
        /// The flag is cleared as soon as the modal dialog returns. The username is read from the
        /// closed form after that, and a true result clears SignedOut before mapping starts again
        /// with App.Start(null, true).
        /// </summary>
        private void Authenticate_Click(object sender, EventArgs e)
        {
            if (!IsAuthenticateLoaded)
            {
                IsAuthenticateLoaded = true;
                AuthenticateADALForm = new AuthenticateADAL();
                AuthenticateADALForm.Activate();
                //We got this new form to authenticate the User to make the initially Main form more clear aka only check / Authenticate the user get drives and close
                var dialogResult = AuthenticateADALForm.ShowDialog();
                IsAuthenticateLoaded = false;
                if (dialogResult != null && (bool)dialogResult)
                {
                    CDMAuthHandler.SetLogonToCache(AuthenticateADALForm.Username);
                    UserDetails.SignedOut = false;
                    App.Start(null, true); //Only start when the credentials are successful; closing the form does nothing else
                }
            }
            else
            {
                AuthenticateADALForm.Activate();
            }
        }

        /// <summary>
        /// ProcessIcons.signout is set before the shared Signout routine clears the user state.
        /// </summary>
        private void Signout_Click(object sender, EventArgs e)
        {
            ProcessIcons.signout = true;
            Signout();
        }

        /// <summary>
        /// Folder redirection is restored first. PreCacheClearDown and IsRefresh must be set before
        /// App.Start, which runs the mapping pass again with these flags.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            FolderRedirection.Restore();
            GeneralSettings.PreCacheClearDown = true;
            GeneralSettings.IsRefresh = true;
            App.Start(null, false);
        }

        /// <summary>
        /// Show is modeless and returns at once, so IsAboutLoaded is cleared straight after the
        /// form appears.
        /// </summary>
        private void About_Click(object sender, EventArgs e)
        {
            if (!IsAboutLoaded)
            {
                IsAboutLoaded = true;
                AboutForm = new FRM_About();
                AboutForm.Activate();
                AboutForm.Activate();
                try
                { AboutForm.Show(); }
                catch { /*dont care if this was open already i just want to bring it to front*/ }
                IsAboutLoaded = false;
            }
            else
            {
                AboutForm.Activate();
            }
        }

        /// <summary>
        /// Nothing changes unless the confirmation dialog returns true. In that case folder
        /// redirection is restored and drives are unmapped (unless OnExitDoNothing is set) before
        /// App.Exit.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
            string message = Language.Resource.Exit_msg;
            Msg msg = new Msg(message, "Cloud Drive Mapper");
            var dialogResult = msg.ShowDialog();
            if (dialogResult != null && (bool)dialogResult)
            {
                FolderRedirection.Restore();
                if (!FlagsHelper.IsSet(MasterSettings.OnExitDoNothing, GeneralSettings.MasterOptions))
                    MappingHandler.UnMapDrivesOnExit();
                App.Exit();
            }
        }

        /// <summary>
        /// Resets the user, licence and session state to their signed-out values. It then deletes
        /// saved cookies, restores folder redirection, removes the cached OneDrive URL from the
        /// registry and clears the cached logon. Drives are unmapped and App.Cleanup runs unless
        /// OnExitDoNothing is set, and finally the session timer is stopped.
        /// </summary>
        private static void Signout()
        {

            UserDetails.Username = null;
            UserDetails.ClassificationID = 0;
            UserDetails.IsAuthenticated = false;
            UserDetails.DriveAuthentications.Clear();
            UserDetails.driveCount = 0;
            GeneralSettings.IsBlocked = true;
            GeneralSettings.ForceLoginPrompt = false;
            GeneralSettings.IsLicenced = false;
            GeneralSettings.LicenceExpired = false;
            GeneralSettings.CustomDriveSettings = CustomDriveSettings.None;
            UserDetails.MetaDBGuid = Guid.Empty;
            GeneralSettings.IsTrial = false;
            GeneralSettings.CreateMySite = true;
            UserDetails.SignedOut = true;
            GeneralSettings.WriteLogToEventLog = true;
            UserDetails.AzureAccessToken = null;
            CookieHandler.DeleteCookiesToDisk();
            FolderRedirection.Restore();
            UserDetails.CachedODUrl = null;

            try
            {
                // Registry key names are not case-sensitive, so this is the same key the logging
                // items open. It is created first when it does not exist yet.
                var key = Registry.CurrentUser.OpenSubKey(@"software\TelmeMex\CloudDriveMapper", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (key == null)
                {
                    Registry.CurrentUser.CreateSubKey(@"software\TelmeMex\CloudDriveMapper");
                    key = Registry.CurrentUser.OpenSubKey(@"software\TelmeMex\CloudDriveMapper", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                // DeleteSubKey throws when the subkey does not exist. The empty catch absorbs
                // that, and any other registry error, so the sign-out carries on.
                key.DeleteSubKey("CachedODUrl");
            }
            catch
            { }
            CDMAuthHandler.SetLogonToCache(null);
            
            // Unmapping and cleanup are skipped as a pair when OnExitDoNothing is set, just as the
            // exit handler skips unmapping.
            if (!FlagsHelper.IsSet(MasterSettings.OnExitDoNothing, GeneralSettings.MasterOptions))
            {
                MappingHandler.UnMapDrivesOnExit();
                App.Cleanup();
            }

            Program.sessionTimer.Stop();
        }
    }
}
