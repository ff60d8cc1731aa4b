/*
 * Process-wide user and session state kept in static properties that any code can read or set:
 * sign-in flags and tokens, raw drive values, per-drive authentication results, folder redirection
 * settings and cached OneDrive root info. RawDrive gives each raw drive value a Guid.
 */
using System;
using System.Collections.Generic;
using Microsoft.Identity.Client;

namespace LANLALOR.CDM.Models
{
    public class RawDrive
    {
        public string RawValue { get; set; }

        public Guid LanlalorId { get; set; }

        /// <summary>
        /// Each call draws a fresh Guid, so the same raw value wrapped twice gets two different
        /// IDs.
        /// </summary>
        public RawDrive(string rawValue)
        {
            this.RawValue = rawValue;
            this.LanlalorId = Guid.NewGuid();
        }

        /// <summary>
        /// Leaves RawValue null; only the ID is set.
        /// </summary>
        public RawDrive(Guid lanlalorId)
        {
            this.LanlalorId = lanlalorId;
        }
    }

    public static class UserDetails
    {
        public static bool IsAuthenticated { get; set; }
        public static string Username { get; set; }
        public static int ClassificationID { get; set; }
        public static Guid MetaDBGuid { get; set; }
        public static string AzureAccessToken { get; set; }
        public static UserLogStatuses UserLogStatus { get; set; } = UserLogStatuses.Unset;

        public static UserLogStatuses UserAuthLogStatus { get; set; } = UserLogStatuses.Unset;

        public static string ADAttribute { get; set; } = null;

        /// <summary>
        /// Starts null, unlike DriveAuthentications, which starts as an empty dictionary, so
        /// readers must check for null before use.
        /// </summary>
        public static List<RawDrive> RawMappedDrives { get; set; } = null;

        /// <summary>
        /// Keyed by lanlalorId. Add with an existing key throws, and the indexer throws for a
        /// missing key, so lookups need TryGetValue or ContainsKey.
        /// </summary>
        public static Dictionary<Guid, AuthenticationResult> DriveAuthentications { get; set; } = new Dictionary<Guid, AuthenticationResult>();

        public static string ComputedSPTenancy { get; set; }
        public static int driveCount { get; set; }

        public static bool SignedOut { get; set; }

        public static bool FolderRedirectionEnabled { get; set; }

        public static string FolderRedirectionDocuments { get; set; }
        public static bool FolderRedirectionDocumentsToRoot { get; set; }
        public static string FolderRedirectionDesktop { get; set; }
        public static string FolderRedirectionDesktopPath { get; set; }
        public static string FolderRedirectionPictures { get; set; }
        public static string FolderRedirectionVideos { get; set; }
        public static string FolderRedirectionMusic { get; set; }
        public static string FolderRedirectionFavorites { get; set; }
        public static string FolderRedirectionDownloads { get; set; }

        public static string FolderRedirectionRoot { get; set; }

        public static bool RefreshDetected { get; set; }
        public static bool RedirApplied { get; set; }

        public static string CachedODUrl { get; set; }

        public static bool AuthProblemDetected { get; set; }
        public static int RebuildInterval { get; set; }

        public static ODRootInfo RootInfo { get; set; }
    }
}
