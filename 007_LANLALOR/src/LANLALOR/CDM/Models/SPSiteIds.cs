/*
 * Pairs a SharePoint id string with its DriveType. It has no parameterless constructor, which
 * DataContract serializers do not need.
 */
using System;
using System.Runtime.Serialization;

namespace LANLALOR.CDM.Models
{
    [DataContract]
    public class SPSiteIds
    {
        [DataMember]
        public string SPId { get; set; }
        [DataMember]
        public DriveType Type { get; set; }
        public SPSiteIds(string spId, DriveType type)
        {
            SPId = spId;
            Type = type;
        }
    }
}
