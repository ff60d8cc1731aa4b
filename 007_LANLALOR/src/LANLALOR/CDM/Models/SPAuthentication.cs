using System;

namespace LANLALOR.CDM.Models
{
    /// <summary>
    /// result of all SharePoint authentication requests
    /// </summary>
    public class AuthenticationResult
    {
        /// <summary>
        /// the URL which was used to request Auth Infomation
        /// </summary>
        public Uri AuthUrl { get; set; }

        /// <summary>
        /// Username of grantor
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// AccessToken (Bearer Token)
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// SPOToken
        /// </summary>
        public SharePointAuthenticationData SPOAuthToken { get; set; }

        /// <summary>
        /// SharePoint Cookies
        /// </summary>
        public SharepointCookieContainer Cookies { get; set; }

        /// <summary>
        /// Is authentication considered successful?
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// how many times have we retried?
        /// </summary>
        public int RetryCount { get; set; }


        /// <summary>
        /// is the authentication valid
        /// </summary>
        public bool AuthValid { get; set; }

        /// <summary>
        /// Tells the caller to build cookies again even when existing ones are present.
        /// </summary>
        public bool ForceCookieCreation { get; set; }

    }

    /// <summary>
    /// SPOExpiryTime is a DateTimeOffset, so comparisons across time zones stay correct.
    /// </summary>
    public class SharePointAuthenticationData
    {
        public string SPOBaseAuthScheme { get; set; }
        public string SPOBaseAuthRealm { get; set; }
        public string SPOToken { get; set; }
        public DateTimeOffset SPOExpiryTime { get; set; }

        public SharePointAuthenticationData(string spoBaseAuthScheme, string spoBaseAuthRealm, string spoToken, DateTimeOffset spoExpiryTime)
        {
            this.SPOBaseAuthScheme = spoBaseAuthScheme;
            this.SPOBaseAuthRealm = spoBaseAuthRealm;
            this.SPOToken = spoToken;
            this.SPOExpiryTime = spoExpiryTime;
        }

        /// <summary>
        /// Parameterless constructor, so a serializer can create an empty instance and fill its
        /// fields later.
        /// </summary>
        public SharePointAuthenticationData()
        {
            // unset ...
        }
    }

    /// <summary>
    /// Holds cookie values as plain strings together with a single shared expiry time.
    /// </summary>
    public class SharepointCookieContainer
    {
        public Uri Domain { get; set; }
        public string SharepointFedAuth { get; set; }
        public string SharepointRtFa { get; set; }
        public string SharepointRspContext { get; set; }
        public string SharepointCCSInfo { get; set; }
        public DateTime AuthExpiry { get; set; }

    }
}
