/*
 * Status records for sync clients. PathStatus pairs a path with a status name, and
 * SyncClientDetectionStatusDetail carries path, user and service details with the status as text.
 * StatusDetailCollection is a list of such details serialized as a collection.
 */
using System.Runtime.Serialization;


namespace LANLALOR.CDM.Models.SyncClientDetection
{
    public class PathStatus
    {
        /// <summary>
        /// Internal, so only this assembly can create these; the status enum is kept as its name,
        /// such as "OnDemandOrUnknown".
        /// </summary>
        internal PathStatus(string FilePath, ServiceStatus FileStatus)
        {
            this.Path = FilePath;
            this.Status = FileStatus.ToString();
        }

        public string Path { get; protected set; }
        public string Status { get; protected set; }
    }

    [DataContract]
    public class SyncClientDetectionStatusDetail
    {
        [DataMember]
        public string LocalPath = null;
        [DataMember]
        public string UserSID = null;
        [DataMember]
        public string UserName = null;
        /// <summary>
        /// Status is not a DataMember; only StatusString is carried across, and setting it parses
        /// Status back (OnDemandOrUnknown when the text names no status).
        /// </summary>
        public ServiceStatus Status;
        internal string statusString;
        [DataMember]
        public string ServiceType = null;
        [DataMember]
        public string StatusString
        {
            get
            {
                return this.statusString;
            }
            set
            {
                try
                {
                    // The text is stored before parsing, so StatusString keeps whatever was sent
                    // even when Status falls back. Enum.Parse here is case-sensitive and also
                    // accepts numeric text, so "7" becomes ServiceStatus 7 whether or not a member
                    // has that value. Null, empty text or an unknown name throws and lands in the
                    // catch.
                    this.statusString = value;
                    this.Status = (ServiceStatus)System.Enum.Parse(typeof(ServiceStatus), value);
                }
                catch
                {
                    this.Status = ServiceStatus.OnDemandOrUnknown;
                }
            }
        }
    }

    [CollectionDataContract]
    public class StatusDetailCollection : System.Collections.Generic.List<SyncClientDetectionStatusDetail>
    {
        public StatusDetailCollection() : base() { }
        /// <summary>
        /// Copies each item into the new list; passing null makes the foreach throw.
        /// </summary>
        public StatusDetailCollection(System.Collections.Generic.List<SyncClientDetectionStatusDetail> items)
        {
            foreach (SyncClientDetectionStatusDetail item in items)
            {
                this.Add(item);
            }
        }
    }
}
