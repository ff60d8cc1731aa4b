/*
 * Token response shape whose member names match the JSON keys; every value, including the expiry
 * fields, is kept as a string, so callers parse numbers themselves.
 */
using System.Runtime.Serialization;

namespace LANLALOR.CDM.Models
{
    public class AuthToken
    {
        [DataMember]
        public string token_type { get; set; }
        [DataMember]
        public string expires_in { get; set; }
        [DataMember]
        public string ext_expires_in { get; set; }
        [DataMember]
        public string expires_on { get; set; }
        [DataMember]
        public string access_token { get; set; }
        [DataMember]
        public string refresh_token { get; set; }
        [DataMember]
        public string id_token { get; set; }
    }
    /// <summary>
    /// Maps only the unique_name key; any other keys in the input are skipped.
    /// </summary>
    [DataContract]
    public class JWTToken
    {
        [DataMember]
        public string unique_name { get; set; }
    }
}
