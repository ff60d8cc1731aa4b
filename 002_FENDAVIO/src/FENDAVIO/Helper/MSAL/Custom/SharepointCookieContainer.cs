using System;

namespace FENDAVIO.Helper.MSAL.Custom
{
    public class SharepointCookieContainer
    {
        public String SharepointFedAuth { get; set; }
        public String SharepointRtFa { get; set; }
        public String SharepointRspContext { get; set; }
        /// <summary>
        /// Tied to the cookies above; expiry is held here and not on AuthenticationResult.
        /// </summary>
        public DateTime AuthExpiry { get; set; } // DateTime of when the token expires
    }
}
