/*
 * Wraps the custom drive list with a username and version; CustomDrives is null when the input
 * omits it.
 */
using System.Runtime.Serialization;

namespace FENDAVIO.Model
{
    [DataContract]
    public class CustomListResponses
    {
        [DataMember]
        public string username { get; set; }
        [DataMember]
        public string version { get; set; }

        [DataMember]
        public CustomListResponse[] CustomDrives { get; set; }

        }
}
