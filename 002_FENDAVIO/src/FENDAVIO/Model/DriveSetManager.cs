using System;
using System.Collections.Generic;
using System.Runtime;
using Microsoft.Win32;
using System.Security.Principal;
using System.Management.Automation;
using FENDAVIO.UIObjects;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.IO;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.Windows;
using FENDAVIO.Helper;
using FENDAVIO.Helper.MSAL;
using FENDAVIO.Helper.MSAL.Custom;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Forms;

namespace FENDAVIO.Model
{
    /// <summary>
    /// Shared mapping lists, one per source type, each created empty at type load so callers can
    /// add without a null check.
    /// </summary>
    public static class MappingDataList
    {
        /// <summary>
        /// Plain static field, not derived from the lists below; it only changes when assigned.
        /// </summary>
        public static int MappableDrivesCnt;

        public static List<MappingDataSPStatic> SPStatic = new List<MappingDataSPStatic>();
        public static List<MappingDataOneDrive> OneDrive = new List<MappingDataOneDrive>();
        public static List<MappingDataMSTeams> MSTeams = new List<MappingDataMSTeams>();
        public static List<MappingDataSPSites> SPSites = new List<MappingDataSPSites>();
        /// <summary>
        /// Reuses the site mapping type, so full-converge entries and site entries share one shape
        /// and differ only by the list holding them.
        /// </summary>
        public static List<MappingDataSPSites> SPFullConverge = new List<MappingDataSPSites>();
        public static List<MappingDataSPGroups> SPGroups = new List<MappingDataSPGroups>();
        /// <summary>
        /// Flattened view across every source; entries are linked back to the per-type lists only
        /// through lanlalorId.
        /// </summary>
        public static List<MappingDataGeneric> AllMappings = new List<MappingDataGeneric>();
        
    }

    /// <summary>
    /// One mapped drive as a single record, whatever its source, so code can handle every drive
    /// through one type.
    /// </summary>
    public class MappingDataGeneric
    {
        public Guid lanlalorId { get; set; }
        public string driveLetter { get; set; }
        public string driveLabel { get; set; }
        public Uri driveRoot { get; set; }
        public Uri AuthCheckUrl { get; set; }
        /// <summary>
        /// Defaults to false until a mapping attempt sets it.
        /// </summary>
        public Boolean successfullyMapped { get; set; }
        public DriveType driveType { get; set; }
        public Boolean isCustomDrive { get; set; }
        public Uri MSEnpoint { get; set; }
        public Boolean hasGraphAccess { get; set; }
        public DriveStatus driveStatus { get; set; }
        public Boolean isConverged { get; set; }
        public Uri primaryWebUrl { get; set; }
        public Boolean isDeepLink { get; set; }

    }

    public class MappingDataSPStatic
    {
        public Guid lanlalorId { get; set; }
        public Uri driveUrl { get; set; }
        public SPSite site { get; set; }
    }

    public class MappingDataOneDrive
    {
        public Guid lanlalorId { get; set; }
        public Uri driveUrl { get; set; }
        public Boolean isMaster { get; set; }
    }

    public class MappingDataMSTeams
    {
        public Guid lanlalorId { get; set; }
        public List<MSTeam> teams { get; set; }
    }
    public class MappingDataSPGroups
    {
        public Guid lanlalorId { get; set; }
        public List<SPGroup> groups { get; set; }
    }
    public class MappingDataSPSites
    {
        public Guid lanlalorId { get; set; }
        public List<SPSite> sites { get; set; }
    }
}
