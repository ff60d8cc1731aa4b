/*
 * Shapes for Teams data: a paged list of joined teams, an MSTeam record with its channels'
 * document libraries, a channel list, a channel's files folder with its parent drive, and the
 * SharePoint IDs behind a team site. CacheResponse and MSTeamConvergeDiscoveryResponse pass lists
 * of SPSite on, each with a flag saying whether a rebuild is needed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANLALOR.CDM.Models
{
    [DataContract]
    public class JoinedTeamsResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }

        /// <summary>
        /// version and username are optional, so a reply without them still deserializes, with both
        /// left null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string version { get; set; }

        [DataMember(IsRequired = false)]
        public string username { get; set; }

        [DataMember]
        public JoinedTeam[] value { get; set; }
    }

    [DataContract]
    public class JoinedTeam
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public string displayName { get; set; }

        [DataMember]
        public bool isArchived { get; set; }
    }

    /// <summary>
    /// Marked both Serializable and DataContract, so it can go through the runtime serializer as
    /// well as data contract serializers, which use only the DataMember properties.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MSTeam
    {
        [DataMember]
        public string groupId { get; set; }

        [DataMember]
        public bool isArchived { get; set; }

        [DataMember]
        public string displayName { get; set; }

        [DataMember]
        public bool isJoined { get; set; }

        [DataMember]
        public List<SPDocLib> channels { get; set; }
    }

    public class CacheResponse
    {
        public List<SPSite> Cache { get; set; }
        public bool RebuildRequired { get; set; }

        /// <summary>
        /// Keeps a reference to the list passed in, not a copy, so later changes to that list show
        /// through Cache.
        /// </summary>
        public CacheResponse(List<SPSite> cache, bool rebuildRequired)
        {
            this.Cache = cache;
            this.RebuildRequired = rebuildRequired;
        }
    }

    public class MSTeamConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<SPSite> Teams { get; set; }
        public bool RebuildRequired { get; set; }

        /// <summary>
        /// Teams starts empty, and RebuildRequired stays false until set.
        /// </summary>
        public MSTeamConvergeDiscoveryResponse()
        {
            this.Teams = new List<SPSite>();
        }
    }

    [DataContract]
    public class MSSPSiteIDResponse
    {
        [DataMember]
        public MSSiteID sharePointIds { get; set; }
    }

    [DataContract]
    public class MSSiteID
    {
        [DataMember]
        public string siteId { get; set; }

        [DataMember]
        public Uri siteUrl { get; set; }

        [DataMember]
        public string webId { get; set; }
    }

    [DataContract]
    public class MSTeamChannelsResponse
    {
        [DataMember]
        public MSTeamChannel[] value { get; set; }
    }

    [DataContract]
    public class MSTeamChannel
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public string displayName { get; set; }

        [DataMember]
        public string description { get; set; }

        [DataMember]
        public string membershipType { get; set; }
    }

    [DataContract]
    public class MSTeamChannelFilesFolder
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string webUrl { get; set; }

        [DataMember]
        public MSTeamChannelFilesFolderParent parentReference { get; set; }
    }

    [DataContract]
    public class MSTeamChannelFilesFolderParent
    {
        [DataMember]
        public string driveId { get; set; }

        /// <summary>
        /// This is the raw string from the reply, not the DriveType enum used by the mapping
        /// records.
        /// </summary>
        [DataMember]
        public string driveType { get; set; }
    }
}
