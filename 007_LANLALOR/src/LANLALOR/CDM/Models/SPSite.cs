/*
 * Declares data contracts for Graph-style JSON about drive items, groups, sites and document
 * libraries, plus plain classes for SharePoint search queries and results. Response wrappers pair
 * a value array with the optional @odata.nextLink, and a null nextLink marks the last page.
 * Several contracts also carry extra members such as successfullyMapped, TypeOrigin and
 * CDMRelayId. These are marked as data members, so they survive a round trip through
 * JSONSerializer.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace LANLALOR.CDM.Models
{
    

    /// <summary>
    /// [Serializable] marks the type for runtime serialization. The DataContract serializers still
    /// read and write only members marked [DataMember].
    /// </summary>
    [Serializable]
    [DataContract]
    public class DriveItem
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string webUrl { get; set; }
        [DataMember]
        public string name { get; set; }
        /// <summary>
        /// parentReference and remoteItem both stay null when the JSON omits them.
        /// </summary>
        [DataMember]
        public DriveItemParentReference parentReference { get; set; }
        [DataMember]
        public DriveItemRemoteItem remoteItem { get; set; }

    }


    [Serializable]
    [DataContract]
    public class DriveItemRemoteItem
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public DriveItemParentReference parentReference { get; set; }
        [DataMember]
        public SharepointIds sharepointIds { get; set; }

    }


    [Serializable]
    [DataContract]
    public class DriveItemParentReference
    {

        [DataMember]
        public string driveId { get; set; }
        [DataMember]
        public string driveType { get; set; }

    }

    [Serializable]
    [DataContract]
    public class SharepointIds
    {
        [DataMember]
        public string listId { get; set; }
        [DataMember]
        public string listItemUniqueId { get; set; }
        [DataMember]
        public string siteId { get; set; }
        [DataMember]
        public string siteUrl { get; set; }
        [DataMember]
        public string tenantId { get; set; }
        [DataMember]
        public string webId { get; set; }
    }


    [Serializable]
    [DataContract]
    public class MSGroupsResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        [DataMember]
        public MSGroup[] value { get; set; }
    }
    [Serializable]
    [DataContract]
    public class MSMembershipResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        /// <summary>
        /// Each value entry is a plain string rather than an object.
        /// </summary>
        [DataMember]
        public string[] value { get; set; }
    }
    [Serializable]
    [DataContract]
    public class MSTeamWebUrlResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        /// <summary>
        /// Here value is a single string, not an array.
        /// </summary>
        [DataMember]
        public string value { get; set; }
    }

    [Serializable]
    [DataContract]
    public class MSGroup
    {
        /// <summary>
        /// IsRequired = false is already the default, so a missing key just leaves the member null
        /// or false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string id { get; set; }
        [DataMember(IsRequired = false)]
        public string[] groupTypes { get; set; }
        [DataMember(IsRequired = false)]
        public string displayName { get; set; }
        [DataMember(IsRequired = false)]
        public string visibility { get; set; }
        [DataMember(IsRequired = false)]
        public string[] resourceProvisioningOptions { get; set; }

        /// <summary>
        /// The JSON key matches the property name exactly, so renaming it changes the JSON both
        /// written and read.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool HasMemebership { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsProcessed { get; set; }
    }



    [Serializable]
    [DataContract]
    public class SPSitesResponse
    {
        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        [DataMember(IsRequired = false)]
        public string username { get; set; }
        [DataMember(IsRequired = false)]
        public string version { get; set; }
        /// <summary>
        /// This is not nullable, so a missing key leaves DateTime.MinValue.
        /// DataContractJsonSerializer writes it in its /Date(milliseconds)/ form.
        /// </summary>
        [DataMember]
        public DateTime lastupdated { get; set; }
        [DataMember]
        public SPSite[] value { get; set; }
    }

    [Serializable]
    [DataContract]
    public class SPSite
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string displayName { get; set; }
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public string webId { get; set; }
        [DataMember]
        public string webUrl { get; set; }
        [DataMember]
        public string webTemplate { get; set; }
        [DataMember]
        public string name { get; set; }

        /// <summary>
        /// Null until populated, so a site read from JSON without doclibs has no list to add to.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<SPDocLib> doclibs { get; set; }

        [DataMember(IsRequired = false)]
        public bool isRoot { get; set; }

        [DataMember(IsRequired = false)]
        public string lanlalorFriendlyName { get; set; }

        /// <summary>
        /// Serialized here, unlike SPDocLib.successfullyMapped, so a site's mapped flag survives a
        /// round trip.
        /// </summary>
        [DataMember]
        public bool successfullyMapped { get; set; }

        /// <summary>
        /// A Uri member, held in the JSON as its string form.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Uri originalPathLookup { get; set; }

        /// <summary>
        /// An enum member, which DataContractJsonSerializer writes as its underlying number.
        /// </summary>
        [DataMember]
        public DriveType TypeOrigin { get; set; }

        [DataMember]
        public bool EvaluatedDocLib { get; set; }

        [DataMember(IsRequired = false)]
        public MSTeam MSTeamInfo { get; set; }

        [DataMember]
        public bool IsTeam { get; set; }

        [DataMember(IsRequired = false)]
        public MSGroup MSGroupInfo { get; set; }
        [DataMember]
        public string CDMRelayId { get; set; }

    }

    /// <summary>
    /// Unlike the other response wrappers here, this one has no [Serializable], so runtime
    /// serialization that requires that attribute rejects it.
    /// </summary>
    [DataContract]
    public class SPDocLibsResponse
    {

        [DataMember(Name = "@odata.nextLink")]
        public string nextLink { get; set; }
        [DataMember]
        public SPDocLib[] value { get; set; }
    }

    [Serializable]
    [DataContract]
    public class SPDocLib
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string webUrl { get; set; }
        [DataMember]
        public string driveType { get; set; }
        [DataMember]
        public string nonStandardChannelSPSiteId { get; set; }
        [DataMember]
        public bool isPrivate { get; set; }
        [DataMember]
        public bool isShared { get; set; }
        /// <summary>
        /// Has no [DataMember], so the DataContract serializers neither write nor read it, and it
        /// comes back false after deserialization.
        /// </summary>
        public bool successfullyMapped { get; set; }


        [DataMember]
        public string deepLinkPath { get; set; }
        [DataMember]
        public string CDMRelayId { get; set; }

    }

    // note that the default constructor creates an object with all
    // empty values. These will return null when assigned to a string.

    public class SharePointQuery
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string ParentLink { get; set; }
        public string WebTemplate { get; set; }
        public string SiteId { get; set; }
        public string WebId { get; set; }
        public string ContentClass { get; set; }
        public string ListId { get; set; }
        public string GroupId { get; set; }
        public bool IsTeam { get; set; }
        public bool IsDocLib { get; set; }


    }
    /// <summary>
    /// A nested search result: PrimaryQueryResult leads to RelevantResults, whose Table holds the
    /// rows. Any level stays null until assigned.
    /// </summary>
    public class SharepointSearchResult
    {
        public SharepointSearchQueryResult PrimaryQueryResult { get; set; }
        public List<SharepointSearchProperty> Properties { get; set; }
    }

    public class SharepointSearchQueryResult
    {
        public SharepointSearchRelevantResult RelevantResults { get; set; }
    }

    public class SharepointSearchRelevantResult
    {
        public SharepointSearchResultTable Table { get; set; }
        public List<SharepointSearchProperty> Properties { get; set; }
        /// <summary>
        /// TotalRows and RowCount are separate counts, and both are zero until set.
        /// </summary>
        public int TotalRows { get; set; }
        public int RowCount { get; set; }
    }
}
