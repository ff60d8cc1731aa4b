/*
 * Holds the OAuth2 requested_token_use value for on-behalf-of token requests.
 */
namespace FENDAVIO.Helper.MSAL
{
    public static class OAuth2RequestedTokenUse
    {
        public const string OnBehalfOf = "on_behalf_of";
    }
}
