/*
 * Holds the process-wide configuration as static properties, plus a few small classes.
 * CommandLineParameters and GeneralSettings are static, so every reader in the process shares one
 * copy and the last writer wins. Nothing here assigns them, so each member starts at null, false
 * or zero until other code fills it. AzureEnvironments.GetAzureADLoginEndPoint fills
 * AzureEndpoints and also writes into the AzureApp instance referenced by
 * GeneralSettings.AzureApp.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    /// <summary>
    /// Static holders for command-line values. Verbose is a string here, unlike the bool
    /// GeneralSettings.Verbose.
    /// </summary>
    public static class CommandLineParameters
    {
        public static string EmailAddress { get; set; }
        public static string ADAttribute { get; set; }
        public static string ClassificationID { get; set; }
        public static string LicenceCode { get; set; }
        public static string Verbose { get; set; }

        public static bool CredentialCacheOverride { get; set; }

        public static string DomainOverride { get; set; }

        public static string Map { get; set; }

        /// <summary>
        /// Holds the enum's zero value until set.
        /// </summary>
        public static AzureEnvironment AzureEnvironment { get; set; }
    }


    /// <summary>
    /// Static settings shared by the whole process. Reference-typed members such as AzureApp,
    /// CustomDriveSettings and SequentialDriveLetters are null until assigned, so readers must not
    /// assume an instance exists.
    /// </summary>
    public static class GeneralSettings
    {
        public static bool CreateMySite { get; set; }
        public static bool IsTrial { get; set; }
        public static string Licence { get; set; }
        public static bool IsSiteLicence { get; set; }
        public static bool Verbose { get; set; }
        public static bool IncludeAuthInfoInLogs { get; set; }
        public static bool ForceLoginPrompt { get; set; }
        public static bool IsBlocked { get; set; }
        public static bool LicenceExpired { get; set; }
        public static bool IsLicenced { get; set; }
        public static string MinimumVersion { get; set; }
        public static string CurrentVersion { get; set; }
        public static List<char> SequentialDriveLetters { get; set; }
        public static string WriteLogToFile { get; set; }
        public static string[] RawSettings { get; set; }
        public static string RelayPath { get; set; }
        public static CustomDriveSettings CustomDriveSettings { get; set; }
        public static BrowserExtensionOptions BrowserExtensionSettings { get; set; }
        public static string LoadPreDesktopUserInit { get; set; }
        public static bool WriteLogToEventLog { get; set; }
        public static string AuthenticationUserAgent { get; set; }
        public static int CookieDuration { get; set; }
        public static int SessionRefreshTimer { get; set; }
        public static int AuthTimeout { get; set; }
        /// <summary>
        /// Must hold an instance before the endpoint setup in AzureEnvironments runs, since that
        /// code writes AzureCloudInstance into it.
        /// </summary>
        public static AzureApp AzureApp { get; set; }
        public static NotificationTypes DisableNotifications { get; set; }
        public static string ManageDriveBlockDriveList { get; set; }
        public static string SPOVanityUrl { get; set; }
        public static bool EnableRelay { get; set; }
        public static int RelayPort { get; set; }
        public static int RelayPortStart { get; set; }

        public static string RelayEXEFilePath { get; set; }

        public static string RelayBasePath { get; set; }

        public static string fileDataBase { get; set; }
        public static string convergedPath { get; set; }
        public static string iconPath { get; set; }
        public static string quickAccessPath { get; set; }
        public static string defaultLogPath { get; set; }
        public static string customDriveConfigPath { get; set; }
        public static string mySPSitesConfigPath { get; set; }
        public static string myFullConvergeConfigPath { get; set; }
        public static string mySPConvergeConfigPath { get; set; }
        public static string mySPSiteByNameConfigPath { get; set; }
        public static string myMSTeamsConfigPath { get; set; }
        public static string myShortcutConfigPath { get; set; }
        public static int SyncClientDetectionInt { get; set; }
        public static string LoginUrlSuffix { get; set; }
        /// <summary>
        /// This bool shares its name with the FileWatcher class below. Inside GeneralSettings the
        /// simple name resolves to this property, not the class.
        /// </summary>
        public static bool FileWatcher { get; set; }
        public static SyncClientDetection.SyncClientOverrideOptions SyncClientDetectionOptions { get; set; }

        public static string SyncClientDetectionPath { get; set; }

        public static SyncClientDetection.SyncClientDetectionStatusDetail SyncClientDetails { get; set; }

        public static bool UseWebView2 { get; set; }

        public static string WebViewBrowserPath { get; set; }

        public static string WebViewUserPath { get; set; }

        public static string CoAuthBinaries { get; set; }

        public static string CoAuthMappingConfig { get; set; }

        public static Prompt AuthUIPromptType { get; set; }

        public static bool IsRefresh { get; set; }

        public static ListConvergeSettings ListConvergeOptions { get; set; }

        public static MasterSettings MasterOptions { get; set; }


        public static FolderRedirectionSettings FolderRedirectionOptions { get; set; }
        public static bool PreCacheClearDown { get; set; }
        public static int CacheRebuildLimitInMin { get; set; }
        public static int HttpMaxRetries { get; set; }
        public static int ConcurrentHttpRequests { get; set; }
        public static int ConcurrentHttpRequestDelayInMs { get; set; }


    }

    /// <summary>
    /// Per-instance app registration values. The endpoint setup overwrites AzureCloudInstance,
    /// while AzureAppId and scope stay null until set.
    /// </summary>
    public class AzureApp
    {
        public AzureCloudInstance AzureCloudInstance { get; set; }
        public string AzureAppId { get; set; }
        public string scope { get; set; }
        /// <summary>
        /// A public field with an initial value, so each new AzureApp starts with this URL rather
        /// than null.
        /// </summary>
        public string AzureReturnUrl = "https://app.example/connect2";
    }

    /// <summary>
    /// Pairs a Guid with its FileSystemWatcher. The watcher is held by reference, and this class
    /// does not dispose it.
    /// </summary>
    public class FileWatcher
    {
        public Guid LANLALORId { get; set; }
        public System.IO.FileSystemWatcher FSW { get; set; }

        public FileWatcher(Guid lanlalorId, System.IO.FileSystemWatcher fSW)
        {
            LANLALORId = lanlalorId;
            FSW = fSW;
        }
    }

    /// <summary>
    /// Static endpoint values with no defaults: each Uri and SharePointClientId is null until
    /// GetAzureADLoginEndPoint runs for a handled environment.
    /// </summary>
    public class AzureEndpoints
    {
        public static AzureEnvironment azureEnvironment { get; set; }

        public static Uri MsLoginEndpoint { get; set; }

        public static Uri SharePointDefaultEndpoint { get; set; }

        public static Uri SharePointEndpoint { get; set; }

        public static Uri OneDriveEndpoint { get; set; }

        public static Uri GraphEndpoint { get; set; }

        public static string SharePointClientId { get; set; }
    }
}
