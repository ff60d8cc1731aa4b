using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FENDAVIO.Helper.MSAL;
using FENDAVIO.Helper.MSAL.Custom;
using Microsoft.Identity.Client;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using Xunit;

namespace FENDAVIO.Tests
{
    /// <summary>Who the user is (GetHRDUsername and the credential vault).</summary>
    public class UsernameTests : IDisposable
    {
        public UsernameTests()
        {
            CommandLineParameters.EmailAddress = null;
            CommandLineParameters.DomainOverride = null;
            CommandLineParameters.CredentialCacheOverride = false;
            CommandLineParameters.ADAttribute = null;
            // The Windows identity cache lives in HKLM; the directory lookup finds nothing here.
            GeneralSettings.MasterOptions = MasterSettings.DisableWindowsLogonAccountTimeout;
            GeneralSettings.Licence = "LIC-1";
        }

        public void Dispose()
        {
            GeneralSettings.MasterOptions = 0;
            CDMAuthHandler.SetLogonToCache(null);
            CommandLineParameters.EmailAddress = null;
            CommandLineParameters.DomainOverride = null;
        }

        [Fact]
        public void VaultEntryCountsOnlyForTheLicenceItWasSavedWith()
        {
            CDMAuthHandler.SetLogonToCache("ann@contoso.com");
            CDMAuthHandler.GetHRDUsername();
            Assert.Equal("ann@contoso.com", UserDetails.Username);

            GeneralSettings.Licence = "LIC-2";
            CDMAuthHandler.GetHRDUsername();
            Assert.Null(UserDetails.Username);
        }

        [Fact]
        public void CommandLineAddressWinsTakesTheDomainOverrideAndIsSaved()
        {
            CDMAuthHandler.SetLogonToCache("ann@contoso.com");
            CommandLineParameters.EmailAddress = "bob@old.example";
            CommandLineParameters.DomainOverride = "contoso.com";
            CDMAuthHandler.GetHRDUsername();
            Assert.Equal("bob@contoso.com", UserDetails.Username);
            Assert.Equal("bob@contoso.com", CDMAuthHandler.GetLogonFromCache().Key);
            Assert.Equal("carl@contoso.com", CDMAuthHandler.DomainOverrideUsername("carl"));
            Assert.Null(CDMAuthHandler.DomainOverrideUsername(""));
        }

        [Fact]
        public void DisabledVaultIsNeitherReadNorWritten()
        {
            CDMAuthHandler.SetLogonToCache("ann@contoso.com");
            GeneralSettings.MasterOptions |= MasterSettings.DisableCredentialSave;
            CDMAuthHandler.SetLogonToCache("bob@contoso.com");
            Assert.Null(CDMAuthHandler.GetLogonFromCache().Key);
            GeneralSettings.MasterOptions = MasterSettings.DisableWindowsLogonAccountTimeout;
            Assert.Equal("ann@contoso.com", CDMAuthHandler.GetLogonFromCache().Key);
        }
    }

    /// <summary>
    /// The sign-in window's course (BrowserWebUiFactory) with a browser that plays the identity
    /// provider: the redirect ends the sign-in, then each SharePoint host is visited for its cookies.
    /// </summary>
    public class SignInWindowTests
    {
        public SignInWindowTests() => GeneralSettings.AuthTimeout = 5000;

        internal class ScriptedBrowser : BrowserWebUiFactory
        {
            public readonly List<Uri> Visited = new List<Uri>();
            public string Answer;
            Func<Uri, bool> navigating;
            Action<Uri> completed;

            public ScriptedBrowser(List<string> urls) : base(urls, "ann@contoso.com") { }

            protected override Control CreateBrowser(Func<Uri, bool> navigating, Action<Uri> completed)
            {
                this.navigating = navigating;
                this.completed = completed;
                return new Control();
            }

            protected override void Navigate(Control browser, Uri uri)
            {
                Visited.Add(uri);
                if (uri.Host.StartsWith("login.")) { if (Answer != null) navigating(new Uri("https://app.example/connect2?" + Answer)); }
                else completed(new Uri(uri, "_layouts/15/start.aspx"));
            }

            protected override Task<Dictionary<string, string>> GetCookiesAsync(Control browser, Uri uri) =>
                Task.FromResult(new Dictionary<string, string> { { "FedAuth", "fa-" + uri.Host }, { "rtFa", "rt" }, { "CCSInfo", "ccs" } });
        }

        static Uri SignIn(ScriptedBrowser browser, bool silent) =>
            browser.GetCustomWebUi(silent).AcquireAuthorizationCodeAsync(new Uri("https://login.example/authorize"), new Uri("https://app.example/connect2"), CancellationToken.None).GetAwaiter().GetResult();

        [Fact]
        public void SignInReturnsTheRedirectThenCollectsEachSitesCookies()
        {
            var browser = new ScriptedBrowser(new List<string> { "https://contoso.sharepoint.com/", "https://contoso-my.sharepoint.com/" }) { Answer = "code=abc" };
            Assert.Equal("code=abc", SignIn(browser, false).Query.TrimStart('?'));
            var cookies = browser.GetSharepointCookies();
            Assert.Equal(new[] { "https://contoso.sharepoint.com/", "https://contoso-my.sharepoint.com/" }, cookies.Keys);
            var tenant = cookies["https://contoso.sharepoint.com/"];
            Assert.Equal(("fa-contoso.sharepoint.com", "rt", "ccs", "contoso.sharepoint.com"), (tenant.SharepointFedAuth, tenant.SharepointRtFa, tenant.SharepointCCSInfo, tenant.Domain.Host));
        }

        [Fact]
        public void RefusedOrUnfinishedSilentSignIn()
        {
            var refused = new ScriptedBrowser(new List<string> { "https://contoso.sharepoint.com/" }) { Answer = "error=interaction_required" };
            Assert.Contains("error=interaction_required", SignIn(refused, true).Query);
            Assert.Single(refused.Visited);
            Assert.Empty(refused.GetSharepointCookies());

            GeneralSettings.AuthTimeout = 300;
            var unfinished = new ScriptedBrowser(new List<string>());
            Assert.Throws<MsalUiRequiredException>(() => SignIn(unfinished, true));
        }
    }

    /// <summary>
    /// MsalAuthManager's sign-in decision and stages. MSAL runs here, but Microsoft's clouds cannot be
    /// reached: the silent stage finds no account and the interactive stages use the scripted browser.
    /// </summary>
    public class SignInStageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "fendavio-signin-" + Guid.NewGuid().ToString("N"));

        public SignInStageTests()
        {
            Directory.CreateDirectory(dir);
            GeneralSettings.AzureApp = new AzureApp { AzureAppId = "7f3c2d1e-0000-4000-8000-000000000001", scope = "User.Read openid offline_access" };
            GeneralSettings.fileDataBase = Path.Combine(dir, "CDMData");
            GeneralSettings.WriteLogToFile = Path.Combine(dir, "CDMLog.txt");
            GeneralSettings.Verbose = true;
            GeneralSettings.AuthTimeout = 5000;
            UserDetails.Username = "ann@contoso.com";
        }

        public void Dispose()
        {
            GeneralSettings.MasterOptions = 0;
            GeneralSettings.Verbose = false;
            GeneralSettings.WriteLogToFile = null;
            UserDetails.DriveAuthentications.Clear();
            Directory.Delete(dir, true);
        }

        string[] Stages() => File.ReadAllLines(Path.Combine(dir, "CDMLog.txt")).Where(l => l.Contains(",39571,")).ToArray();

        [Fact]
        public void NoSignInWhenEveryDrivePassesBothChecks()
        {
            using (var server = new LocalServer((r, b) => (r.Url.AbsolutePath == "/v1.0/me" || r.Cookies["FedAuth"]?.Value == "f" ? 200 : 401, "{}")))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                var drive = new MappingDataGeneric { lanlalorId = Guid.NewGuid(), AuthCheckUrl = new Uri(server.Root, "sites/a") };
                UserDetails.DriveAuthentications[drive.lanlalorId] = new LANLALOR.CDM.Models.AuthenticationResult { AuthUrl = drive.AuthCheckUrl, AccessToken = "graph-token", Cookies = new SharepointCookieContainer { SharepointFedAuth = "f", SharepointRtFa = "r" } };

                var results = MsalAuthManager.Authenticate(new List<MappingDataGeneric> { drive }).GetAwaiter().GetResult();
                Assert.True(results[drive.lanlalorId].IsSuccessful);
                Assert.Contains("/sites/a", server.Requests);
                Assert.Empty(Stages());
            }
        }

        [Fact]
        public void SkippedStagesCostNoRetryAndABusyServiceIsAskedAgain()
        {
            // IWA and the silent web UI are switched off; the sign-in page answers "temporarily unavailable".
            GeneralSettings.MasterOptions = MasterSettings.NoIWAAuth | MasterSettings.NoSilentAuth;
            var browser = new SignInWindowTests.ScriptedBrowser(new List<string>()) { Answer = "error=temporarily_unavailable" };
            var authenticate = typeof(MsalAuthManager).GetMethod("Authenticate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Null(((Task<Microsoft.Identity.Client.AuthenticationResult>)authenticate.Invoke(null, new object[] { browser, true })).GetAwaiter().GetResult());
            Assert.Equal(3, browser.Visited.Count);
            Assert.Equal(new[] { "Silent Refresh", "IWA", "Interactive Never/SilentUI Refresh", "Interactive WebUI Refresh", "Interactive WebUI Refresh", "Interactive WebUI Refresh" }, Stages().Select(l => l.Split(',')[3].Trim()));
        }
    }
}
