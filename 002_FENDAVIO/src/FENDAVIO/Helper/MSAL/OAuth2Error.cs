/*
 * Holds OAuth2 error code strings as constants for shared use.
 */
namespace FENDAVIO.Helper.MSAL
{
    public static class OAuth2Error
    {
        public const string LoginRequired = "login_required";
        public const string AuthorizationPending = "authorization_pending";
    }
}
