using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.IO;

namespace FENDAVIO.Helper.SyncClientDetection
{
    [ServiceContract]
    public interface IOdSyncStatusWS
    {
        [OperationContract]
        StatusDetailCollection GetStatus();
    }
    [Flags]
    public enum SyncClientOverrideOptions
    {
        /// <summary>
        /// Bit flags meant to be combined, e.g. DoNotMapOneDrive | DoNotMapTeams = 36; a new member
        /// must take the next unused power of two.
        /// </summary>
        NoFolderRedirection = 1,
        FolderRedirectionToLocal = 2,
        DoNotMapOneDrive = 4,
        DoNotMapExternalOD = 8,
        DoNotMapSharePointStatic = 16,
        DoNotMapTeams = 32,
        DoNotMapSPGroups = 64,
        DoNotMapSPSites = 128,
        DoNotMapFullConverge = 256,
    }

    public class PathStatus
    {
        internal PathStatus(string FilePath, ServiceStatus FileStatus)
        {
            Path = FilePath;
            // Keeps only the enum name as text, e.g. "Syncing", not its numeric value.
            Status = FileStatus.ToString();
        }

        public string Path { get; protected set; }
        public string Status { get; protected set; }
    }
    [DataContract]
    public class SyncClientDetectionStatusDetail
    {
        [DataMember]
        public String LocalPath;
        [DataMember]
        public string UserSID;
        [DataMember]
        public string UserName;
        /// <summary>
        /// Not a DataMember, so it is not serialised and comes back as Error (0) after
        /// deserialisation.
        /// </summary>
        internal ServiceStatus Status;
        internal string statusString;
        [DataMember]
        public string ServiceType;
        [DataMember]
        public string StatusString
        {
            get
            {
                return statusString;
            }
            set
            {
                try
                {
                    statusString = value;

                }
                catch
                {
                    Status = ServiceStatus.OnDemandOrUnknown; // our fallback status to do full checks on all files
                }
            }
        }

        public List<PathStatus> GetUnsynchedFiles(bool StopAtFirst = true)
        {
            // Reads the whole tree before checking any file, so a large folder costs a full
            // listing even when StopAtFirst returns after the first hit.
            var files = Directory.GetFiles(LocalPath, "*.*", SearchOption.AllDirectories);
            var sClient = new OdSyncStatusWS();
            var retList = new List<PathStatus>();
            int i = 0;
            foreach (var file in files)
            {
                var result = sClient.GetStatus(file);
                // Only Error, Shared, Syncing and ReadOnly files are reported; unknown and
                // up-to-date files are skipped.
                if (result == ServiceStatus.OnDemandOrUnknown || result == ServiceStatus.UpToDate || result == ServiceStatus.SharedSync )  //OnDemandOrUnknown is perhaps unknown, Shared is perhaps not synchronisable
                    continue;
                retList.Add(new PathStatus(file, result));
                if (StopAtFirst)
                    return retList;
                // Post-increment, so the first yield comes after 101 reported files and then after
                // every further 101. Skipped files do not count toward this.
                if (i++ == 100)
                {
                    i = 0;
                    System.Threading.Thread.Sleep(0); //Try to yield and do some work - processor is not going to be fully occupied while we do full file scan
                }
            }
            return retList;
        }
    }
    [CollectionDataContract]
    public class StatusDetailCollection : List<SyncClientDetectionStatusDetail>
    {
        public StatusDetailCollection()
        {
        }

        public StatusDetailCollection(List<SyncClientDetectionStatusDetail> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
    /// <summary>
    /// The numeric values are part of the data contract; renumbering them changes what status a
    /// given value maps to.
    /// </summary>
    [DataContract]
    public enum ServiceStatus
    {
        [EnumMember]
        Error = 0,
        [EnumMember]
        Shared = 0x1,
        [EnumMember]
        SharedSync = 0x2,
        [EnumMember]
        UpToDate = 0x3,
        [EnumMember]
        Syncing = 0x4,
        [EnumMember]
        ReadOnly = 0x5,
        [EnumMember]
        OnDemandOrUnknown = 0x6
    }
}
