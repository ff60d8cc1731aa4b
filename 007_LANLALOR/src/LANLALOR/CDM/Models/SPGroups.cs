/*
 * Shapes for reading group listings: pages of MySPGroup entries, an SPGroupsResponse that wraps an
 * array of SPGroup with version, user and timestamp, and a discovery response that gathers groups
 * into a list. Each SPGroup can hold the SPSite behind it and whether its drive mapped.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace LANLALOR.CDM.Models
{
    /// <summary>
    /// No access modifier, so this class is internal and only code in this assembly can use it; the
    /// same holds for SPGroupsResponse.
    /// </summary>
    [DataContract]
    class MySPGroupsResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }

        [DataMember]
        public MySPGroup[] value { get; set; }
    }

    [DataContract]
    public class MySPGroup
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public string displayName { get; set; }

        /// <summary>
        /// A missing key does not fail deserialization here; the property just stays null, as does
        /// webUrl below.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string mail { get; set; }

        [DataMember(IsRequired = false)]
        public string webUrl { get; set; }
    }

    [DataContract]
    class SPGroupsResponse
    {
        [DataMember]
        public string version { get; set; }

        [DataMember]
        public string username { get; set; }

        [DataMember]
        public DateTime lastupdated { get; set; }
        [DataMember]
        public SPGroup[] value { get; set; }
    }

    [DataContract]
    public class SPGroup
    {
        /// <summary>
        /// group id
        /// </summary>
        [DataMember]
        public string groupId { get; set; }

        [DataMember]
        public bool isArchived { get; set; }

        /// <summary>
        /// displayName
        /// </summary>
        [DataMember]
        public string displayName { get; set; }

        /// <summary>
        /// description
        /// </summary>
        [DataMember]
        public string description { get; set; }

        [DataMember]
        public SPSite spsite { get; set; }

        /// <summary>
        /// Friendly Name
        /// </summary>
        [DataMember]
        public string lanlalorFriendlyName { get; set; }

        /// <summary>
        /// is the drive mapped or mapped no not
        /// </summary>
        [DataMember]
        public bool successfullyMapped { get; set; }
    }



    public class SPGroupConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<SPGroup> Groups { get; set; }


        /// <summary>
        /// Groups starts empty, so results can be added straight away.
        /// </summary>
        public SPGroupConvergeDiscoveryResponse()
        {
            this.Groups = new List<SPGroup>();
        }
    }

}
