using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FENDAVIO.Helper.SAML
{
    /// <summary>
    /// WS-Trust 2005 client for an STS "usernamemixed" endpoint (username and password in the
    /// message, over TLS).
    /// </summary>
    internal static class SamlHandler
    {
        private static readonly XNamespace saml = "urn:oasis:names:tc:SAML:1.0:assertion";

        /// <summary>
        /// Asks the STS for a SAML 1.0 bearer token for appliesTo and returns the assertion XML.
        /// When the answer holds no assertion (a SOAP fault such as FailedAuthentication) the
        /// answer itself is returned; an STS that cannot be reached throws. The request is sent
        /// once: a failed sign-in is not repeated.
        /// </summary>
        internal static async Task<string> GetSAMLUsernameMixed(string appliesTo, Uri stsEndpoint, string username, string password, Dictionary<string, string> headers)
        {
            DateTime now = DateTime.UtcNow;
            string envelope =
$@"<s:Envelope xmlns:s=""http://www.w3.org/2003/05/soap-envelope"" xmlns:a=""http://www.w3.org/2005/08/addressing"" xmlns:u=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">
<s:Header>
<a:Action s:mustUnderstand=""1"">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>
<a:MessageID>urn:uuid:{Guid.NewGuid()}</a:MessageID>
<a:ReplyTo><a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address></a:ReplyTo>
<a:To s:mustUnderstand=""1"">{SecurityElement.Escape(stsEndpoint.ToString())}</a:To>
<o:Security s:mustUnderstand=""1"" xmlns:o=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">
<u:Timestamp u:Id=""_0""><u:Created>{now:yyyy-MM-ddTHH:mm:ss.fffZ}</u:Created><u:Expires>{now.AddMinutes(10):yyyy-MM-ddTHH:mm:ss.fffZ}</u:Expires></u:Timestamp>
<o:UsernameToken u:Id=""uuid-{Guid.NewGuid()}""><o:Username>{SecurityElement.Escape(username)}</o:Username><o:Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"">{SecurityElement.Escape(password)}</o:Password></o:UsernameToken>
</o:Security>
</s:Header>
<s:Body>
<t:RequestSecurityToken xmlns:t=""http://schemas.xmlsoap.org/ws/2005/02/trust"">
<wsp:AppliesTo xmlns:wsp=""http://schemas.xmlsoap.org/ws/2004/09/policy""><a:EndpointReference><a:Address>{SecurityElement.Escape(appliesTo)}</a:Address></a:EndpointReference></wsp:AppliesTo>
<t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>
<t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>
<t:TokenType>urn:oasis:names:tc:SAML:1.0:assertion</t:TokenType>
</t:RequestSecurityToken>
</s:Body>
</s:Envelope>";

            var response = await HttpUtility.SendHttpRequestRetry(stsEndpoint, null, HttpMethod.Post, false, null, null, envelope, "application/soap+xml", headers, noRetry: true);
            if (string.IsNullOrEmpty(response.Contents)) return string.Empty;
            try
            {
                XElement assertion = XDocument.Parse(response.Contents).Descendants(saml + "Assertion").FirstOrDefault();
                return assertion != null ? assertion.ToString(SaveOptions.DisableFormatting) : response.Contents;
            }
            catch (System.Xml.XmlException)
            {
                return response.Contents;
            }
        }
    }
}
