using System;
using System.Collections.Generic;

namespace FENDAVIO.Helper.MSAL
{
    /// <summary>
	/// OAuth2 Value constants
	/// </summary>
	public static class OAuth2Value
    {
        /// <summary>
        /// Value for Code Challenge method, value is S256.
        /// </summary>
        public const string CodeChallengeMethodValue = "S256";

        /// <summary>
        /// Open id scope
        /// </summary>
        public const string ScopeOpenId = "openid";

        /// <summary>
        /// Offline access scope
        /// </summary>
        public const string ScopeOfflineAccess = "offline_access";

        /// <summary>
        /// Profile scope
        /// </summary>
        public const string ScopeProfile = "profile";

        /// <summary>
        /// Reserved OIDC scopes
        /// </summary>
        public static readonly HashSet<string> ReservedScopes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ScopeOpenId, ScopeProfile, ScopeOfflineAccess };
    }

    /// <summary>
    /// Prompt value used for 
    /// </summary>
    public class PromptValue
    {
        /// <summary>
        /// Force logout of AAD if the resource uri is an AAD one
        /// </summary>
        public const string Login = "login";

        /// <summary>
        /// trigger MSA session refresh
        /// </summary>
        public const string RefreshSession = "refresh_session";

        /// <summary>
        /// do not send auth request if user is not already logged in
        /// </summary>
        public const string AttemptNone = "attempt_none";
    }
}
