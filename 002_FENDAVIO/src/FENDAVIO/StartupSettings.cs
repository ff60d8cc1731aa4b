using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LANLALOR.CDM.Models;
using Microsoft.Identity.Client;
using Microsoft.Win32;

namespace FENDAVIO
{
    /// <summary>
    /// Fills GeneralSettings at the start of each run: the program's files, the administrator's
    /// values (per user first, then per machine) and the command line switches (/Name=value).
    /// </summary>
    public static class StartupSettings
    {
        internal const string ProductKey = @"SOFTWARE\TelmeMex\CloudDriveMapper";

        public static bool ForceLoginAuthPrompt { get; set; }

        /// <summary>
        /// One value: HKCU first, HKLM when the user has none; null when neither has it.
        /// </summary>
        internal static string ReadValue(string name)
        {
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, hive == RegistryHive.CurrentUser ? RegistryView.Default : view))
                using (var key = baseKey.OpenSubKey(ProductKey))
                {
                    string value = key?.GetValue(name)?.ToString();
                    if (!string.IsNullOrEmpty(value)) return value;
                }
            }
            return null;
        }

        private static int ReadInt(string name, int fallback = 0) => int.TryParse(ReadValue(name), out int v) ? v : fallback;

        private static bool ReadBool(string name) => IsTrue(ReadValue(name));

        private static bool IsTrue(string value) => value != null && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));

        public static void ProcessRegistry()
        {
            SetPaths();

            GeneralSettings.Licence = ReadValue("Licence");
            GeneralSettings.IsSiteLicence = ReadBool("IsSiteLicence");
            GeneralSettings.MasterOptions = (MasterSettings)ReadInt("MasterSettings");
            GeneralSettings.CustomDriveSettings = (CustomDriveSettings)ReadInt("CustomDriveSettings");
            GeneralSettings.ListConvergeOptions = (ListConvergeSettings)ReadInt("ListConvergeSettings");
            GeneralSettings.FolderRedirectionOptions = (FolderRedirectionSettings)ReadInt("FolderRedirectionSettings");
            GeneralSettings.BrowserExtensionSettings = (BrowserExtensionOptions)ReadInt("BrowserExtensionSettings");
            GeneralSettings.SyncClientDetectionInt = ReadInt("SyncClientDetection");
            GeneralSettings.DisableNotifications = (NotificationTypes)ReadInt("DisableNotifications");
            GeneralSettings.ManageDriveBlockDriveList = ReadValue("ManageDriveBlockDriveList");
            GeneralSettings.EnableRelay = ReadBool("EnableRelay");
            GeneralSettings.RelayPortStart = ReadInt("RelayPortStart", 5000);
            GeneralSettings.RelayEXEFilePath = ReadValue("RelayEXEFilePath");
            GeneralSettings.UseWebView2 = ReadBool("UseWebView2");
            // The tray's "future logging" items keep their choice in the VerboseLogging bit.
            GeneralSettings.Verbose = ReadBool("verbose") || GeneralSettings.MasterOptions.HasFlag(MasterSettings.VerboseLogging);
            GeneralSettings.WriteLogToFile = ReadValue("WriteLogToFile");
            GeneralSettings.IncludeAuthInfoInLogs = ReadBool("IncludeAuthInfoInLogs");
            GeneralSettings.LoginUrlSuffix = ReadValue("LoginUrlSuffix") ?? GeneralSettings.LoginUrlSuffix;
            // A Refresh from the tray sets PreCacheClearDown (with IsRefresh) before this run; it stays.
            GeneralSettings.PreCacheClearDown = GeneralSettings.IsRefresh || GeneralSettings.MasterOptions.HasFlag(MasterSettings.PreCacheClearDown);

            // "H,I,J" or "HIJ": the letters the licence's drives are given in turn, lower case as
            // LicenceHandler compares them with the letters taken.
            var letters = ReadValue("SequentialDriveLetters");
            GeneralSettings.SequentialDriveLetters = letters?.ToLowerInvariant().Where(char.IsLetter).ToList() ?? new List<char>();

            // A field named like a Prompt value ("SelectAccount", "ForceLogin", …).
            var prompt = typeof(Prompt).GetField(ReadValue("AuthUIPromptType") ?? "", BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            GeneralSettings.AuthUIPromptType = (Prompt?)prompt?.GetValue(null) ?? Prompt.SelectAccount;

            GeneralSettings.AzureApp = new AzureApp
            {
                AzureAppId = ReadValue("AzureAppId") ?? BasicAppId(),
                scope = "User.Read openid offline_access",
                AzureCloudInstance = AzureCloudInstance.AzurePublic
            };
            GeneralSettings.AzureApp.AzureReturnUrl = ReadValue("AzureReturnUrl") ?? GeneralSettings.AzureApp.AzureReturnUrl;
        }

        // Kept apart so that reading the settings does not load the WPF App class unless needed.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string BasicAppId() => App.azureAppIDBasic;

        /// <summary>
        /// The program's files, in one folder under the local application data (the folder the
        /// Office add-ins read CoAuthMappings.json from).
        /// </summary>
        private static void SetPaths()
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper");
            string cache = Path.Combine(root, "Cache");
            GeneralSettings.fileDataBase = Path.Combine(root, "CDMData");
            GeneralSettings.convergedPath = Path.Combine(root, "Converged");
            GeneralSettings.iconPath = Path.Combine(root, "Icons");
            GeneralSettings.quickAccessPath = root;
            GeneralSettings.defaultLogPath = Path.Combine(root, "Logs");
            GeneralSettings.customDriveConfigPath = Path.Combine(root, "CustomDrives.json");
            GeneralSettings.mySPSitesConfigPath = Path.Combine(cache, "SPSites.json");
            GeneralSettings.myFullConvergeConfigPath = Path.Combine(cache, "FullConverge.json");
            GeneralSettings.mySPConvergeConfigPath = Path.Combine(cache, "SPConverge.json");
            GeneralSettings.mySPSiteByNameConfigPath = Path.Combine(cache, "SPSiteByName.json");
            GeneralSettings.myMSTeamsConfigPath = Path.Combine(cache, "MSTeams.json");
            GeneralSettings.myShortcutConfigPath = Path.Combine(cache, "Shortcuts.json");
            GeneralSettings.CoAuthBinaries = Path.Combine(root, "CoAuthBinaries");
            GeneralSettings.CoAuthMappingConfig = Path.Combine(root, "CoAuthMappings.json");
            GeneralSettings.SyncClientDetectionPath = Path.Combine(root, "SyncClientDetection");
            GeneralSettings.WebViewUserPath = Path.Combine(root, "WebView2");
        }

        /// <summary>
        /// Switches are /Name=value (or -Name=value); a bare /Name means true.
        /// </summary>
        public static void ProcessParameters(string[] args)
        {
            foreach (var arg in args ?? new string[0])
            {
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-')) continue;
                int eq = arg.IndexOf('=');
                string name = (eq < 0 ? arg.Substring(1) : arg.Substring(1, eq - 1)).ToLowerInvariant();
                string value = eq < 0 ? "true" : arg.Substring(eq + 1);
                switch (name)
                {
                    case "emailaddress": CommandLineParameters.EmailAddress = value; break;
                    case "adattribute": CommandLineParameters.ADAttribute = value; break;
                    case "classificationid": CommandLineParameters.ClassificationID = value; break;
                    case "domainoverride": CommandLineParameters.DomainOverride = value; break;
                    case "map": CommandLineParameters.Map = value; break;
                    case "credentialcacheoverride": CommandLineParameters.CredentialCacheOverride = IsTrue(value); break;
                    case "licencecode":
                        CommandLineParameters.LicenceCode = value;
                        GeneralSettings.Licence = value;
                        break;
                    case "verbose":
                        CommandLineParameters.Verbose = value;
                        GeneralSettings.Verbose = IsTrue(value);
                        break;
                    case "azureenvironment":
                        CommandLineParameters.AzureEnvironment = (AzureEnvironment)Enum.Parse(typeof(AzureEnvironment), value, true);
                        break;
                    case "forceloginauthprompt": ForceLoginAuthPrompt = IsTrue(value); break;
                    case "preclear": GeneralSettings.PreCacheClearDown = IsTrue(value); break;
                }
            }

            if (GeneralSettings.AzureApp != null)
                GeneralSettings.AzureApp.AzureCloudInstance = CloudInstance(CommandLineParameters.AzureEnvironment);
        }

        private static AzureCloudInstance CloudInstance(AzureEnvironment environment)
        {
            switch (environment)
            {
                case AzureEnvironment.China: return AzureCloudInstance.AzureChina;
                case AzureEnvironment.Germany: return AzureCloudInstance.AzureGermany;
                case AzureEnvironment.USGovernment: return AzureCloudInstance.AzureUsGovernment;
                default: return AzureCloudInstance.AzurePublic;
            }
        }

        /// <summary>
        /// True when the administrator asks for the slow timings (BrakeMode), read again on every
        /// rebuild so it can be switched while the program runs.
        /// </summary>
        public static bool BrakeModeDetection()
        {
            return ReadBool("BrakeMode");
        }
    }
}
