/*
 * Carries one web URL string, serialized as a data contract member.
 */
using System.Runtime.Serialization;

namespace LANLALOR.CDM.Models
{
    [DataContract]
    public class SPWebURL
    {
        [DataMember]
        public string webUrl { get; set; }
    }
}
