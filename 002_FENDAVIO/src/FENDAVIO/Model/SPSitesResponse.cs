/*
 * Contracts for site and document library lists: SPSitesResponse and SPDocLibsResponse are pages
 * with an @odata.nextLink, SPSite nests its libraries, and SPConvergeDiscoveryResponse gathers
 * sites and starts with an empty list. JoinedTeamsResponse and SPWebURL cover joined teams and a
 * bare web URL. Several SPSite and SPDocLib properties have no DataMember, so they hold working
 * state only and are never read from or written to JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENDAVIO.Model
{
    /// <summary>
    /// Both attributes apply, and DataContractJsonSerializer follows the DataContract and its
    /// DataMember list.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class SPSitesResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }

        [DataMember(IsRequired = false)]
        public string username { get; set; }
        [DataMember(IsRequired = false)]
        public string version { get; set; }
        [DataMember()]
        public DateTime lastupdated { get; set; }
        [DataMember()]
        public SPSite[] value { get; set; }
    }

    [Serializable]
    [DataContract()]
    public class SPSite
    {
        [DataMember()]
        public string id { get; set; }
        [DataMember()]
        public string displayName { get; set; }
        [DataMember()]
        public string description { get; set; }
        [DataMember()]
        public string webUrl { get; set; }

        [DataMember()]
        public string name { get; set; }
        [DataMember(IsRequired = false)]
        public List<SPDocLib> doclibs { get; set; }

        [DataMember(IsRequired = false)]
        public bool isRoot { get; set; }
        [DataMember(IsRequired = false)]
        public string lanlalorFriendlyName { get; set; }
        /// <summary>
        /// successfullyMapped, TypeOrigin and EvaluatedDocLib are not data members, so after
        /// deserialization they are false or the DriveType default.
        /// </summary>
        public bool successfullyMapped { get; set; }

        /// <summary>
        /// originalPathLookup is a Uri data member, so it travels through JSON with the rest of the
        /// site.
        /// </summary>
        [DataMember(IsRequired =false)]
        public Uri originalPathLookup{ get; set; }
        public DriveType TypeOrigin { get; set; }

        public bool EvaluatedDocLib { get; set; }
    }


    [DataContract()]
    public class SPDocLibsResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        [DataMember()]
        public SPDocLib[] value { get; set; }
    }

    [Serializable]
    [DataContract()]
    public class SPDocLib
    {
        [DataMember()]
        public string id { get; set; }
        [DataMember()]
        public string name { get; set; }
        [DataMember()]
        public string webUrl { get; set; }
        [DataMember()]
        public string driveType { get; set; }
        /// <summary>
        /// This is not a data member, so each library read from JSON starts unmapped.
        /// </summary>
        public bool successfullyMapped { get; set; }
    }

    public class SPConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<SPSite> Sites { get; set; }

        public SPConvergeDiscoveryResponse()
        {
            Sites = new List<SPSite>();
        }
    }
    
    [DataContract()]
    internal class SPWebURL
    {
        [DataMember()]
        public string webUrl { get; set; }
    }

    [DataContract()]
    internal class JoinedTeamsResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        [DataMember(IsRequired = false)]
        public string version { get; set; }
        [DataMember(IsRequired = false)]
        public string username { get; set; }
        [DataMember()]
        public JoinedTeam[] value { get; set; }
    }

    [DataContract()]
    internal class JoinedTeam
    {
        [DataMember()]
        public string id { get; set; }
        [DataMember()]
        public string displayName { get; set; }
        [DataMember()]
        public string description { get; set; }
        [DataMember()]
        public string isArchived { get; set; }
    }
}
