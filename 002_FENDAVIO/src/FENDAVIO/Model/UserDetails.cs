using FENDAVIO.Helper.MSAL;
using FENDAVIO.UIObjects;
using System;
using System.Collections.Generic;

namespace FENDAVIO.Model
{
    /// <summary>
    /// Process-wide sign-in and configuration state; as static properties every caller shares one
    /// copy, and nothing here synchronises access across threads.
    /// </summary>
    public static class UserDetails
    {
        // Core
        // Track whether the user has been properly authenticated
        public static bool IsAuthenticated { get; set; }

        // Stores the name of the user
        //e.g. admin
        public static String Username { get; set; }

        // Classification ID is the ID of the current drive set that is applied to the individual
        public static int ClassificationID { get; set; }

        //MetaDBGuid is the GUID that is stored for the current user
        public static Guid MetaDBGuid { get; set; }

        public static String AzureAccessToken { get; set; }
        /// <summary>
        /// Keyed by a drive's lanlalorId, so each drive holds at most one result; storing a second
        /// result under the same Guid through the indexer replaces the first, while Add throws.
        /// </summary>
        public static Dictionary<Guid, AuthenticationResult> DriveAuthentications {get;set;} = new Dictionary<Guid, AuthenticationResult>();


        //Should track whether logs are to be stored remotely or not
        public static UserLogStatuses UserLogStatus { get; set; } = UserLogStatuses.Unset;
        //Should track whether dynamic authentication log is to be stored remotely or not
        public static UserLogStatuses UserAuthLogStatus { get; set; } = UserLogStatuses.Unset;

        public static string ADAttribute { get; set; }
        /// <summary>
        /// No initialiser, so this stays null until assigned and must be checked before
        /// enumeration.
        /// </summary>
        public static List<String> RawMappedDrives { get; set; }
        public static int driveCount { get; set; }
        /// <summary>
        /// Kept separate from IsAuthenticated; nothing in this class keeps the two flags
        /// consistent.
        /// </summary>
        public static Boolean SignedOut { get; set; }

        //FolderRedirection
        public static Boolean FolderRedirectionEnabled { get; set; }
        public static String FolderRedirectionDocuments { get; set; }
        /// <summary>
        /// Paired with FolderRedirectionDocuments; the two values are stored independently.
        /// </summary>
        public static Boolean FolderRedirectionDocumentsToRoot { get; set; }
        public static String FolderRedirectionDesktop { get; set; }
        public static String FolderRedirectionPictures { get; set; }
        public static String FolderRedirectionVideos { get; set; }
        public static String FolderRedirectionMusic { get; set; }
        public static String FolderRedirectionFavorites { get; set; }
        public static String FolderRedirectionDownloads { get; set; }
        public static String FolderRedirectionRoot { get; set; }

        public static Boolean RefreshDetected { get; set; }
        public static Boolean RedirApplied { get; set; }

        /// <summary>
        /// Null until assigned; an empty string is not treated differently here.
        /// </summary>
        public static string CachedODUrl { get; set; }

        public static bool AuthProblemDetected { get; set; }
        
        public static int RebuildInterval { get; set; }
    }
}
