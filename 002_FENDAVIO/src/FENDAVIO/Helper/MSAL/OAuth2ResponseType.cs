namespace FENDAVIO.Helper.MSAL
{
    public static class OAuth2ResponseType
    {
        // OAuth2 authorization response_type specified by RFC 6749 https://tools.ietf.org/html/rfc6749#section-4.2.1
        public const string Code = "code";
    }
}
