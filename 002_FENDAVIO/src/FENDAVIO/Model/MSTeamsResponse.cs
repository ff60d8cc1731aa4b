/*
 * Data contracts for Teams data: MSTeamsResponse is a dated list of MSTeam entries tagged with
 * version and username, while the channel and files-folder classes mirror single JSON replies.
 * Discovery results are gathered in MSTeamConvergeDiscoveryResponse, whose Teams list starts empty
 * so callers can add to it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENDAVIO.Model
{
    [DataContract()]
    internal class MSTeamsResponse
    {
        [DataMember()]
        public string version { get; set; }
        [DataMember()]
        public string username { get; set; }
        /// <summary>
        /// DataContractJsonSerializer reads and writes DateTime in its own /Date(ms)/ form by
        /// default, not as ISO text.
        /// </summary>
        [DataMember()]
        public DateTime lastupdated { get; set; }
        [DataMember()]
        public MSTeam[] value { get; set; }
    }

    [DataContract()]
    public class MSTeam
    {
        [DataMember()]
        public string groupId { get; set; }
        [DataMember()]
        public string isArchived { get; set; }
        [DataMember()]
        public string displayName { get; set; }
        [DataMember()]
        public string description { get; set; }

        /// <summary>
        /// Each team nests the SPSite it maps to, reusing the site contract from the sites model.
        /// </summary>
        [DataMember()]
        public SPSite spsite { get; set; }

        [DataMember()]
        public string lanlalorFriendlyName { get; set; }

        [DataMember()]
        public bool successfullyMapped { get; set; }
    }

    public class MSTeamConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<MSTeam> Teams { get; set; }

        public MSTeamConvergeDiscoveryResponse()
        {
            Teams = new List<MSTeam>();
        }
    }

    [DataContract()]
    internal class MSTeamChannelsResponse
    {
        [DataMember()]
        public MSTeamChannel[] value { get; set; }

    }

    [DataContract()]
    public class MSTeamChannel
    {
        [DataMember()]
        public string id { get; set; }
        [DataMember()]
        public string displayName { get; set; }
        [DataMember()]
        public string description { get; set; }
    }

    [DataContract()]
    internal class MSTeamChannelFilesFolder
    {
        [DataMember()]
        public string id { get; set; }
        [DataMember()]
        public string name { get; set; }
        [DataMember()]
        public string webUrl { get; set; }
        /// <summary>
        /// parentReference is where the drive id and drive type of the files folder are read from.
        /// </summary>
        [DataMember()]
        public MSTeamChannelFilesFolderParent parentReference { get; set; }
    }

    [DataContract()]
    internal class MSTeamChannelFilesFolderParent
    {
        [DataMember()]
        public string driveId { get; set; }
        [DataMember()]
        public string driveType { get; set; }
    }
}
