/*
 * Contracts for group lists: MySPGroupsResponse is one page of groups with a link to the next, and
 * SPGroupsResponse is a dated list of SPGroup entries shaped like MSTeam.
 * SPGroupConvergeDiscoveryResponse collects results and starts with an empty Groups list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENDAVIO.Model
{
    [DataContract()]
    internal class MySPGroupsResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }

        [DataMember()]
        public MySPGroup[] value { get; set; }
    }

    [DataContract()]
    public class MySPGroup
    {
        [DataMember()]
        public string id { get; set; }
        [DataMember()]
        public string displayName { get; set; }
        /// <summary>
        /// mail and webUrl may be absent from a group entry and are then left null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string mail { get; set; }
        [DataMember(IsRequired = false)]
        public string webUrl { get; set; }
    }

    [DataContract()]
    internal class SPGroupsResponse
    {
        [DataMember()]
        public string version { get; set; }
        [DataMember()]
        public string username { get; set; }
        [DataMember()]
        public DateTime lastupdated { get; set; }
        [DataMember()]
        public SPGroup[] value { get; set; }
    }

    [DataContract()]
    public class SPGroup
    {
        [DataMember()]
        public string groupId { get; set; }
        [DataMember()]
        public string isArchived { get; set; }
        [DataMember()]
        public string displayName { get; set; }
        [DataMember()]
        public string description { get; set; }

        [DataMember()]
        public SPSite spsite { get; set; }

        [DataMember()]
        public string lanlalorFriendlyName { get; set; }

        [DataMember()]
        public bool successfullyMapped { get; set; }
    }

    public class SPGroupConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<SPGroup> Groups { get; set; }

        public SPGroupConvergeDiscoveryResponse()
        {
            Groups = new List<SPGroup>();
        }
    }
}
