using System;
using System.Collections.Generic;
using FENDAVIO.Helper.Licence;
using FENDAVIO.Helper.SAML;
using LANLALOR.CDM.Models;
using Xunit;

namespace FENDAVIO.Tests
{
    /// <summary>
    /// The licence gate. What stops a run (App.Stop) needs WPF, so here: the encryption stand-in
    /// yields no licence, and the licence server's answers (served on 127.0.0.1) come back as the
    /// gate reads them.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void EncryptionStandInYieldsNoLicence()
        {
            GeneralSettings.Licence = "[0A1B2C]";
            Assert.Null(LicenceHandler.DecryptLicence());
            Assert.Equal("0A1B2C", GeneralSettings.Licence);
        }

        [Fact]
        public void LicenceServerAnswersAsTheGateReadsThem()
        {
            var headers = new Dictionary<string, string> { { "X-MS-Client-Application", "CDM" } };
            Uri silent = new Uri($"http://127.0.0.1:{LocalServer.FreePort()}/adfs/services/trust/2005/usernamemixed/");
            Assert.ThrowsAny<Exception>(() => SamlHandler.GetSAMLUsernameMixed("urn:CDM:NonLANLALOR", silent, "u", "p", headers).GetAwaiter().GetResult());

            string answer = null, request = null, client = null;
            using (var sts = new LocalServer((r, body) => { request = body; client = r.Headers["X-MS-Client-Application"]; return (answer.Contains("Fault") ? 500 : 200, answer); }))
            {
                Uri endpoint = new Uri(sts.Root, "adfs/services/trust/2005/usernamemixed/");
                answer = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body><s:Fault><s:Code><s:Value>s:Sender</s:Value><s:Subcode><s:Value>a:FailedAuthentication</s:Value></s:Subcode></s:Code></s:Fault></s:Body></s:Envelope>";
                string fault = SamlHandler.GetSAMLUsernameMixed("urn:CDM:NonLANLALOR", endpoint, "NonFENDAVIO42@accounts.example", "a<b", headers).Result;
                Assert.Contains("FailedAuthentication", fault);
                Assert.Single(sts.Requests);
                Assert.Contains("<o:Username>NonFENDAVIO42@accounts.example</o:Username>", request);
                Assert.Contains(">a&lt;b</o:Password>", request);
                Assert.Contains("<a:Address>urn:CDM:NonLANLALOR</a:Address>", request);
                Assert.Equal("CDM", client);

                answer = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body><t:RequestSecurityTokenResponse xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"><t:RequestedSecurityToken>"
                    + "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:1.0:assertion\"><saml:AttributeStatement><saml:Attribute AttributeName=\"classificationID\"><saml:AttributeValue>0</saml:AttributeValue></saml:Attribute></saml:AttributeStatement></saml:Assertion>"
                    + "</t:RequestedSecurityToken></t:RequestSecurityTokenResponse></s:Body></s:Envelope>";
                string assertion = SamlHandler.GetSAMLUsernameMixed("urn:CDM:NonLANLALOR", endpoint, "u", "p", headers).Result;
                Assert.StartsWith("<saml:Assertion", assertion);
                Assert.DoesNotContain("Envelope", assertion);
            }
        }
    }
}
