/*
 * Holds a site discovery result, with its sites and a rebuild flag, plus data contracts for a
 * drive root's web URL and IDs and for a tenant's list of verified domains.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANLALOR.CDM.Models
{
    public class SPConvergeDiscoveryResponse
    {
        public DiscoveryResponseType ResponseType { get; set; }
        public List<SPSite> Sites { get; set; }
        public bool RebuildCache { get; set; }

        /// <summary>
        /// Sites starts as an empty list, so a caller can add or count sites without a null check.
        /// ResponseType and RebuildCache keep their defaults until set.
        /// </summary>
        public SPConvergeDiscoveryResponse()
        {
            this.Sites = new List<SPSite>();
        }
    }

    [DataContract]
    public class ODRootInfo
    {
        [DataMember]
        public string webUrl { get; set; }
        [DataMember]
        public SharepointIds sharepointIds { get; set; }
    }

    [DataContract]
    public class MSTenantResponse
    {
        [DataMember]
        public List<MSTenant> value { get; set; }
    }

    [DataContract]
    public class MSTenant
    {
        [DataMember]
        public List<VerifiedDomains> verifiedDomains { get; set; }
    }

    [DataContract]
    public class VerifiedDomains
    {
        [DataMember]
        public bool isDefault { get; set; }

        [DataMember]
        public bool isInitial { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string type { get; set; }
    }
}
