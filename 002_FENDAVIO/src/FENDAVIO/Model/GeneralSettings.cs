/*
 * Process-wide settings bag whose static properties hold flags, paths, timeouts and the AzureApp
 * object that sign-in code reads. No code in this class loads or checks values, so each property
 * keeps its type default until it is assigned: false for bools, 0 for ints, and null for strings,
 * arrays and AzureApp.
 */
using FENDAVIO.Helper;
using Microsoft.Identity.Client;

namespace FENDAVIO.Model
{
    /// <summary>
    /// General Settings Object which reads settings.json options
    /// </summary>
    public static class GeneralSettings
    {
        public static bool AllowUserExit { get; set; }
        public static bool CreateMySite { get; set; }
        public static bool IsTrial { get; set; }
        public static bool AllowInstall { get; set; }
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
        public static string[] LANLALORFedStackURLS { get; set; }
        public static bool OverrideExit { get; set; }
        public static bool OnExitDoNothing { get; set; }
        public static string WriteLogToFile { get; set; }
        public static bool HideBalloonTip { get; set; }
        public static string[] RawSettings { get; set; }
        public static bool MultiLanguage { get; set; }
        public static bool AllowCustomDrives { get; set; }
        public static bool MultipleInstancesAllowed { get; set; }
        public static string LoadPreDesktopUserInit { get; set; }
        public static bool DisableEnforceChangeDriveLabel { get; set; }
        public static bool WritePerformanceLogs { get; set; }
        public static string UserAgent { get; set; }
        public static int CookieDuration { get; set; }
        public static int SessionRefreshTimer { get; set; }
        public static bool WriteLogToEventLog { get; set; }
        public static bool DisableCredentialSave { get; set; }
        public static int SilentAuthTimeout { get; set; }
        /// <summary>
        /// Unlike the other flags this one is nullable, so null, meaning never set, is distinct
        /// from an explicit false.
        /// </summary>
        public static bool? DisablePermissionCheck { get; set; }
        public static bool DisableCustomIcons { get; set; }
        /// <summary>
        /// Static reference to one AzureApp object; it is null until assigned, and
        /// AzureEnvironments writes AzureCloudInstance through it, so it must be set first.
        /// </summary>
        public static AzureApp AzureApp { get; set; }
        public static bool DoNotUseAzureAD { get; set; }
        public static bool EnableAdvanceMode { get; set; }
        public static bool DisableNotifications { get; set; }

        public static string ManageDriveTemplates { get; set; }
        public static string ManageDriveBlockDriveList { get; set; }

        public static bool PreAuthClearDown { get; set; }
        public static bool PreCacheClearDown { get; set; }
        public static string fileDataBase { get; set; }
        public static string convergedPath { get; set; }
        public static string iconPath { get; set; }
        public static string defaultLogPath { get; set; }
        public static string customDriveConfigPath { get; set; }
        public static string mySPSitesConfigPath { get; set; }
        public static string myFullConvergeConfigPath { get; set; }
        public static string mySPSiteByNameConfigPath { get; set; }
        public static string myMSTeamsConfigPath { get; set; }
        public static string mySPGroupsConfigPath { get; set; }
        /// <summary>
        /// The override is held both as a raw int and as a SyncClientOverrideOptions value, and
        /// this class keeps them as independent properties without syncing one to the other.
        /// </summary>
        public static int SyncClientDetectionOverrideInt { get; set; }
        public static SyncClientDetection.SyncClientOverrideOptions SyncClientDetectionOverrideOptions { get; set; }
        public static string SyncClientDetectionPath { get; set; }
        public static SyncClientDetection.SyncClientDetectionStatusDetail SyncClientDetails { get; set; }
        public static bool TeamsToDocLib { get; set; }
        public static bool IWAByPass { get; set; }
        public static bool DisableUserLogMenu { get; set; }
    }
    /// <summary>
    /// Per-instance sign-in app settings: the return URL and scope are public fields with initial
    /// values, while AzureCloudInstance and AzureAppId are properties with no default.
    /// </summary>
    public class AzureApp
    {
        public string AzureReturnUrl = "https://cdm.example/connect2";
        public string scope = "User.Read openid offline_access"; //Space separated scopes which defines what access permissions we want on the given token        
        public AzureCloudInstance AzureCloudInstance { get; set; }
        public string AzureAppId { get; set; }

    }
}
