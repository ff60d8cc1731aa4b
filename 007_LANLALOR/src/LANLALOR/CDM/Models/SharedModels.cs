/*
 * Shared constants and enums for drive kinds, statuses, notifications, cache retrieval, discovery
 * results, settings bitmasks and language choice, plus a static holder for message text. The
 * [Flags] enums are bitmasks whose members combine with bitwise OR, so one integer setting can
 * carry many options. The other enums set no values, so member order alone fixes each number.
 * Messages holds process-wide mutable state that any code can read or overwrite.
 */
using System;

namespace LANLALOR.CDM.Models
{
    public enum AppName
    {
        Word,
        Excel,
        PowerPoint,
    };

    public static class DriveTypes
    {
        /// <summary>
        /// These are const strings, so their values are compiled into every caller, and changing
        /// one needs those callers rebuilt.
        /// </summary>
        public const string ODType = "LANLALOROneDrive";
        public const string SPSByNameType = "SPSSiteByName";
        public const string SPSConvergeType = "SPConverge";
        public const string FullConvergedType = "FullConverged";
    }

    /// <summary>
    /// Each member's number is its position: MyOneDrive is 0 and OneDriveLibShortcuts is 19, and
    /// inserting a member shifts every later value.
    /// </summary>
    public enum DriveType
    {
        MyOneDrive,
        ExternalOneDrive,
        SharePointStatic,
        SharePointSiteConverge,
        SharePointFullConverge,
        MSTeamConverge,
        GenericConverge,
        GenericNetwork,
        CustomPreperation,
        ShortcutConverge,
        Blocked,
        IntunedWindowsSettings,
        FSDrive,
        SPDocLibrary,
        SPFileOrFolder,
        SPFileOrFolderSmall,
        SharepointShortcut,
        SubSite,
        Xdrive,
        OneDriveLibShortcuts
    }

    public enum DrivePermission
    {
        Valid,
        NoCookieAvailable,
        BlockedBrowseDirectory,
        NotApplicable
    }

    /// <summary>
    /// Delayed is 0, so a DriveStatus left at its default reads as Delayed rather than Undefined,
    /// which is 12.
    /// </summary>
    public enum DriveStatus
    {
        Delayed,
        Sanitised,
        Blocked,
        Unprocessed,
        NotForMap,
        Online,
        Offline,
        Pending,
        Failed,
        ValidationIssue,
        BuildList,
        Restricted,
        Undefined
    }
    /// <summary>
    /// Members are distinct powers of two, so Error | Information is 12, and (value &amp; Error) !=
    /// 0 tests for one type; no member is 0.
    /// </summary>
    [Flags]
    public enum NotificationTypes
    {
        Mandatory = 1,
        LicenceKey = 2,
        Error = 4,
        Information = 8,
        Authentication = 16,
        LicenceKeyNotPresent = 32,
        Update = 64,
        Trial = 128,
        Unmap = 256,
        SILENT_ERROR = 512,
    };

    /// <summary>
    /// Unset is 0, so a field never assigned reads as Unset rather than Enabled.
    /// </summary>
    public enum UserLogStatuses
    {
        Unset,
        Enabled,
        Disabed
    };

    /// <summary>
    /// Disabled is 0, so HasFlag(Disabled) is true for every value; Allow | Auto is 3.
    /// </summary>
    [Flags]
    public enum BrowserExtensionOptions
    {
        Disabled = 0,
        Allow = 1,
        Auto = 2
    }

    public enum CacheRetrieval
    {
        Initial,
        CacheOnly,
        WithoutCache,
        Quickest,
        Canary,
        Startup,
        CheckLocal,
        AllDrives,
        SpDoAll,
        CacheFirst,
        Auto,
        ADWithSRVFallback,
        Default,
        ForceNewAccessAndCache,
        RebuildCache,
        UseCacheDoNotRebuild
    }

    public enum DiscoveryResponseType
    {
        FullFromCache,
        Partial,
        Full,
        CacheHit,
        Rebuilt,
        CacheBuildInProgress,
        UseCacheByDefault,
        DiscoverUsingCache,
        NoShortcuts,
        Fallback
    }

    [Flags]
    public enum FolderRedirectionSettings
    {
        //Folder Redirection
        FolderRedirectionDocumentsToRoot = 1,
        FolderRedirectionDocuments = 2,
        FolderRedirectionDesktop = 4,
        FolderRedirectionPictures = 8,
        FolderRedirectionVideos = 16,
        FolderRedirectionMusic = 32,
        FolderRedirectionFavorites = 64,
        FolderRedirectionDownloads = 128,
        /// <summary>
        /// This bit sits between UseGerman (32768) and UseChineseSimplified (131072), so folder and
        /// language bits interleave and no single contiguous range selects only the folder options.
        /// </summary>
        FolderRedirectionUseRoot = 65536,

        //Languages
        UseSpanish = 256,
        UsePortuguese = 512,
        UseArabic = 1024,
        UseFrench = 2048,
        UseDutch = 4096,
        UseRussian = 8192,
        UseItalian = 16384,
        UseGerman = 32768,
        UseChineseSimplified = 131072,
        UseChineseTraditional = 262144
    };

    public enum AzureEnvironment
    {
        Production,
        PPE,
        China,
        Germany,
        USGovernment
    }

    /// <summary>
    /// Bits 4 and 0x4000000 have no member; EnableBasicMode | VerboseLogging is 33.
    /// </summary>
    [Flags]
    public enum MasterSettings
    {
        EnableBasicMode = 1,
        UseRootLogin = 2,
        NoIWAAuth = 8,
        NoSilentAuth = 16,
        VerboseLogging = 32,
        NoUserExit = 64,
        WriteLogToEventLog = 128,
        AllowMultipleInstances = 256,
        DisableEnforceChangeDriveLabel = 512,
        DisableCredentialSave = 1024,
        PreAuthClearDown = 2048,
        PreCacheClearDown = 4096,
        ExitConvergeClearDown = 8192,
        AllowUsersLanguageSelection = 16384,
        DoNotUseAzureAD = 32768,
        IncludeAuthInfoInLogs = 65536,
        OnExitDoNothing = 131072,
        DoNotCacheInOD = 262144,
        DisableUserLogMenu = 524288,
        DoNotSuppressJSError = 1048576,
        DisableModernSharing = 2097152,
        HideLicenceKey = 4194304,
        RevertToWebControl = 8388608,
        /// <summary>
        /// Values switch to hex here; 0x1000000 is 16777216, the bit after RevertToWebControl.
        /// </summary>
        EnableCustomCoAuth = 0x1000000,
        AllowCustomDrive = 0x2000000,
        EnableManageMyDrives = 0x8000000,
        DisableWindowsLogonAccountTimeout = 0x10000000
    };

    /// <summary>
    /// Groups follow name prefixes, not bit ranges: SPConverge_OnlyShowSitesWithMembership is 1 but
    /// the FullConverge_ counterpart is 64.
    /// </summary>
    [Flags]
    public enum ListConvergeSettings
    {
        //General show options
        SPConverge_OnlyShowSitesWithMembership = 1,
        FullConverge_ShowOnlyTeams = 2,
        FullConverge_ShowServiceIcons = 4,
        FullConverge_NoIcons = 8,
        SPConverge_NoIcons = 16,
        TeamsConverge_NoIcons = 32,
        FullConverge_OnlyShowSitesWithMembership = 64,
        FullConverge_OnlyShowSiteWithGroups = 128,
        SPConverge_OnlyShowSiteWithGroups = 256,
        OneDrive_NoIcons = 512,
        TeamsConverge_ShowArchiveTeams = 1024,
        FullConverge_ShowArchiveTeams = 2048,
        FullConverge_ShowCommunicationSiteWithoutMembership = 4096,
        SPConverge_ShowCommunicationSiteWithoutMembership = 8192,
        ListConvergeExludeMSTeams = 16384,
        ListConvergeExludeSharepointSites = 32768,
        TeamMembership = 65536,
    };

    [Flags]
    public enum CustomDriveSettings
    {
        None = 0,
        AllowConverged = 1,
        AllowManual = 2,
        AllowSelection = 4,
        AllowOneDrive = 8,
        AllowManualWithoutDocLib = 16,
        AllowShortcuts = 32
    }

    public enum SelectedItemType
    {
        Unknown,
        Folder,
        PreviewFile,
        DownloadFile,
        ExtenalOneDrive,
        Other
    }

    /// <summary>
    /// These statics are shared across the process; foundError starts false and both strings start
    /// null until assigned.
    /// </summary>
    public static class Messages
    {
        public static bool foundError = false;
        public static string ErrorMsg;
        public static string CurrentMsg;
    }

    /// <summary>
    /// The uint backing lets an unsigned 32-bit result be cast directly; members are listed out of
    /// order but cover 0 to 6 once each.
    /// </summary>
    public enum BinaryType : uint
    {
        SCS_32BIT_BINARY = 0, //  A 32-bit Windows-based application
        SCS_64BIT_BINARY = 6, //  A 64-bit Windows-based application.
        SCS_DOS_BINARY = 1, // An MS-DOS – based application
        SCS_OS216_BINARY = 5, //  A 16-bit OS/2-based application
        SCS_PIF_BINARY = 3, //   A PIF file that executes an MS-DOS based application
        SCS_POSIX_BINARY = 4, //  A  POSIX – based application
        SCS_WOW_BINARY = 2, // A 16-bit Windows-based application`
    };

}
