/*
 * Data shapes for token JSON: AuthToken keeps every field, expiry values included, as a string,
 * and JWTToken carries only unique_name, so any other claim is ignored when read.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace FENDAVIO.Model
{
    /// <summary>
    /// Auth Token Object The Graph API Returns 
    /// </summary>
    public class AuthToken
    {
        [DataMember()]
        public string token_type { get; set; }
        [DataMember()]
        public string expires_in { get; set; }
        [DataMember()]
        public string ext_expires_in { get; set; }
        [DataMember()]
        public string expires_on { get; set; }
        [DataMember()]
        public string access_token { get; set; }
        [DataMember()]
        public string refresh_token { get; set; }
        [DataMember()]
        public string id_token { get; set; }
    }

    [DataContract()]
    public class JWTToken
    {
        [DataMember()]
        public string unique_name { get; set; }
    }
}
