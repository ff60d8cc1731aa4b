using FENDAVIO.Helper.MSAL.Custom;
using Microsoft.SharePoint.Client;
using System;


namespace FENDAVIO.Helper.MSAL
{
    /// <summary>
    /// One sign-in result per drive; the access token and the cookies are stored as separate routes
    /// to authentication.
    /// </summary>
    public class AuthenticationResult
    {
        public Uri Domain { get; set; }
        public String Username { get; set; }
        public String AccessToken { get; set; }
        public SharepointCookieContainer Cookies { get; set; }
        public Boolean IsSuccessful { get; set; }
        public int RetryCount { get; set; }
        public Boolean AuthValid { get; set; }
    }
}
