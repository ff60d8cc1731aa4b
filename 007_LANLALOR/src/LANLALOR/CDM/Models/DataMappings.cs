using System;
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{

    /// <summary>
    /// Shared static lists that start empty; each must be cleared explicitly before a new load to
    /// avoid duplicates, and none are locked.
    /// </summary>
    public static class MappingDataList
    {
        /// <summary>
        /// Starts at zero and is counted separately from the lists, so it can drift from their
        /// actual sizes.
        /// </summary>
        public static int MappableDrivesCnt = 0;
        public static List<MappingDataSPStatic> SPStatic = new List<MappingDataSPStatic>();
        public static List<MappingDataOneDrive> OneDrive = new List<MappingDataOneDrive>();
        public static List<MappingDataShortcuts> Shortcuts = new List<MappingDataShortcuts>();
        public static List<MappingDataMSTeams> MSTeams = new List<MappingDataMSTeams>();
        public static List<MappingDataSPSites> SPSites = new List<MappingDataSPSites>();
        /// <summary>
        /// Uses the same element type as SPSites but is held as a separate list.
        /// </summary>
        public static List<MappingDataSPSites> SPFullConverge = new List<MappingDataSPSites>();
        public static List<MappingDataGeneric> AllMappings = new List<MappingDataGeneric>();
    }

    /// <summary>
    /// Flat record for one mapped drive; lanlalorId ties it to the typed records in MappingDataList
    /// and to entries in DriveAuthentications.
    /// </summary>
    public class MappingDataGeneric
    {
        /// <summary>
        /// ensure we can deterministically link back/forth
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// what drive letter?
        /// </summary>
        public string driveLetter { get; set; }
        /// <summary>
        /// what drive label?
        /// </summary>
        public string driveLabel { get; set; }
        /// <summary>
        /// what is the drive path
        /// </summary>
        public Uri driveRoot { get; set; }
        /// <summary>
        /// which url is this drive bound via MSAL for auth
        /// </summary>
        public Uri AuthCheckUrl { get; set; }
        /// <summary>
        /// is the drive mapped or mapped no not
        /// </summary>
        public bool successfullyMapped { get; set; }
        /// <summary>
        /// what type of drive are we mapping
        /// </summary>
        public DriveType driveType { get; set; }
        /// <summary>
        /// is it a custom drive shouldnt be refreshed
        /// </summary>
        public bool isCustomDrive { get; set; }
        /// <summary>
        /// what is the graph endpoint associated with this drive
        /// </summary>
        public Uri MSEnpoint { get; set; }
        /// <summary>
        /// is it mapped and capable of graph? (psuedo aka mstenant)
        /// </summary>
        public bool hasGraphAccess { get; set; }
        /// <summary>
        /// is it mapped but when auth happens wil it be safe to resume
        /// </summary>
        public DriveStatus driveStatus { get; set; }
        /// <summary>
        /// is this site actively converging
        /// if true -> stop all services (fornow)
        /// </summary>
        public bool isConverged { get; set; }
        /// <summary>
        /// is the primaryWebUrl
        /// </summary>
        public Uri primaryWebUrl { get; set; }
        /// <summary>
        /// is - deepLinkType value returned from the request
        /// </summary>
        public bool isDeepLink { get; set; }
        /// <summary>
        /// require by meta db
        /// </summary>
        public bool createAsFolder { get; set; }
        /// <summary>
        /// required by meta db
        /// </summary>
        public bool addToQuickAccess { get; set; }
        /// <summary>
        /// require by meta db
        /// </summary>
        public bool rebuildCache { get; set; }
    }

    /// <summary>
    /// Mapping data for a sharepoint static drive
    /// </summary>
    public class MappingDataSPStatic
    {
        /// <summary>
        /// use to lookup the mapping in the central users
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// driveUrl for use in shell extensions triggers
        /// </summary>
        public Uri driveUrl { get; set; }
        /// <summary>
        /// site api
        /// </summary>
        public SPSite site { get; set; }
    }

    /// <summary>
    /// Mapping data for a OneDrive
    /// </summary>
    public class MappingDataOneDrive
    {
        /// <summary>
        /// use to lookup the mapping in the central users
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// driveUrl for use in shell extensions triggers
        /// </summary>
        public Uri driveUrl { get; set; }
        /// <summary>
        /// managed by outlook and not lanlalor protected.
        /// </summary>
        public bool isMaster { get; set; }
    }

    /// <summary>
    /// Mapping data for a shortcut
    /// </summary>
    public class MappingDataShortcuts
    {
        /// <summary>
        /// use to lookup the mapping in the central users
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// shortcut to list or list of sites
        /// </summary>
        public List<SPSite> sites { get; set; }
    }

    /// <summary>
    /// Mapping data for the MSTeam
    /// </summary>
    public class MappingDataMSTeams
    {
        /// <summary>
        /// use to lookup the mapping in the central users
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// timed jobs can send down 1 or many teams to extend
        /// </summary>
        public List<SPSite> teams { get; set; }
    }

    /// <summary>
    /// Mapping data for a sp groups drive
    /// </summary>
    public class MappingDataSPGroups
    {
        /// <summary>
        /// use to lookup the mapping in the central users
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// shortcut to list or list of sites
        /// </summary>
        public List<SPGroup> groups { get; set; }
    }

    /// <summary>
    /// Mapping data for a sp converge drive
    /// </summary>
    public class MappingDataSPSites
    {
        /// <summary>
        /// use to lookup the mapping in the central users
        /// </summary>
        public Guid lanlalorId { get; set; }
        /// <summary>
        /// shortcut to list or list of sites
        /// </summary>
        public List<SPSite> sites { get; set; }
    }

}
