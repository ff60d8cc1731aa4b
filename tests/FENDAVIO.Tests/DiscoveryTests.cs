using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using Microsoft.Win32;
using Xunit;
using DriveType = LANLALOR.CDM.Models.DriveType;

namespace FENDAVIO.Tests
{
    /// <summary>Graph and SharePoint answers served on 127.0.0.1, with the endpoints pointed at the server.</summary>
    public class DiscoveryTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "fendavio-discovery-" + Guid.NewGuid().ToString("N"));
        readonly Guid driveId = Guid.NewGuid();

        public DiscoveryTests()
        {
            GeneralSettings.HttpMaxRetries = 3;
            GeneralSettings.ConcurrentHttpRequests = 2;
            GeneralSettings.ConcurrentHttpRequestDelayInMs = 1;
            GeneralSettings.MasterOptions = MasterSettings.DoNotCacheInOD; // no cloud copies of the caches
            GeneralSettings.ListConvergeOptions = 0;
            GeneralSettings.CacheRebuildLimitInMin = 60;
            GeneralSettings.mySPSitesConfigPath = Path.Combine(dir, "sites.json");
            GeneralSettings.myFullConvergeConfigPath = Path.Combine(dir, "full.json");
            GeneralSettings.mySPConvergeConfigPath = Path.Combine(dir, "spconverge.json");
            GeneralSettings.mySPSiteByNameConfigPath = Path.Combine(dir, "byname.json");
            UserDetails.Username = "ann@contoso.com";
            UserDetails.AzureAccessToken = "graph-token";
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            UserDetails.DriveAuthentications.Clear();
        }

        [Fact]
        public void SendHttpRequestRetryRetriesOnlyThrottlingAndServerErrors()
        {
            int busy = 0;
            using (var server = new LocalServer((r, b) =>
                r.Url.AbsolutePath == "/busy" ? (++busy < 3 ? 503 : 200, "ok")
                : r.Url.AbsolutePath == "/missing" ? (404, "none") : (500, "broken")))
            {
                var ok = HttpUtility.SendHttpRequestRetry(server.Root, "busy", HttpMethod.Get).Result;
                Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
                Assert.Equal("ok", ok.Contents);
                Assert.Equal(3, busy);

                Assert.Equal(HttpStatusCode.NotFound, HttpUtility.SendHttpRequestRetry(server.Root, "missing", HttpMethod.Get).Result.StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, HttpUtility.SendHttpRequestRetry(server.Root, "/broken", HttpMethod.Get).Result.StatusCode);
                Assert.Equal(1, server.Requests.Count(p => p == "/missing"));
                Assert.Equal(3, server.Requests.Count(p => p == "/broken"));
            }
            Assert.ThrowsAny<Exception>(() => HttpUtility.SendHttpRequestRetry(new Uri($"http://127.0.0.1:{LocalServer.FreePort()}/"), null, HttpMethod.Get).GetAwaiter().GetResult());
        }

        static string Row(string title, string path, string template, string groupId) =>
            "{\"Cells\":[" + string.Join(",", new[] { ("Title", title), ("Path", path), ("WebTemplate", template), ("SiteId", "s-" + title), ("WebId", "w-" + title), ("GroupId", groupId) }
                .Select(c => $"{{\"Key\":\"{c.Item1}\",\"Value\":\"{c.Item2}\",\"ValueType\":\"Edm.String\"}}")) + "]}";

        [Fact]
        public void ConvergeAllParsesTheSearchAndJoinsTeamsThenAnswersFromItsCache()
        {
            using (var server = new LocalServer((r, b) =>
            {
                string path = r.Url.AbsolutePath;
                if (path == "/_api/search/query")
                    return (200, "{\"PrimaryQueryResult\":{\"RelevantResults\":{\"RowCount\":4,\"TotalRows\":4,\"Table\":{\"Rows\":["
                        + Row("Intranet", "https://contoso.sharepoint.com/sites/intranet", "SITEPAGEPUBLISHING", "00000000-0000-0000-0000-000000000000") + ","
                        + Row("Sales", "https://contoso.sharepoint.com/sites/sales", "GROUP", "11111111-1111-1111-1111-111111111111") + ","
                        + Row("Sales-Private", "https://contoso.sharepoint.com/sites/sales-private", "TEAMCHANNEL", "11111111-1111-1111-1111-111111111111") + ","
                        + Row("Old", "https://contoso.sharepoint.com/sites/old", "GROUP", "22222222-2222-2222-2222-222222222222") + "]}}}}");
                if (path == "/v1.0/me/JoinedTeams")
                    return (200, "{\"value\":[{\"id\":\"11111111-1111-1111-1111-111111111111\",\"displayName\":\"Sales\",\"isArchived\":false},{\"id\":\"22222222-2222-2222-2222-222222222222\",\"displayName\":\"Old\",\"isArchived\":true}]}");
                if (path.EndsWith("/channels")) return (200, "{\"value\":[]}");
                return (404, "{}");
            }))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                UserDetails.DriveAuthentications[driveId] = new AuthenticationResult { AuthUrl = server.Root, Cookies = new SharepointCookieContainer { SharepointFedAuth = "f", SharepointRtFa = "r" } };

                var full = SharePointHandler.ConvergeAll(CacheRetrieval.RebuildCache, driveId, DriveType.SharePointFullConverge).Result;
                Assert.Equal(DiscoveryResponseType.Rebuilt, full.ResponseType);
                Assert.Equal(new[] { "Intranet", "Sales" }, full.Sites.Select(s => s.displayName));
                var sales = full.Sites[1];
                Assert.True(sales.IsTeam && sales.MSTeamInfo.isJoined);
                Assert.Equal("contoso.sharepoint.com,s-Sales,w-Sales", sales.id);

                var sitesOnly = SharePointHandler.ConvergeAll(CacheRetrieval.RebuildCache, driveId, DriveType.SharePointSiteConverge).Result;
                Assert.Equal(new[] { "Intranet" }, sitesOnly.Sites.Select(s => s.displayName));

                int searches = server.Requests.Count(p => p.StartsWith("/_api/search/query"));
                var cached = SharePointHandler.ConvergeAll(CacheRetrieval.Default, driveId, DriveType.SharePointFullConverge).Result;
                Assert.Equal(DiscoveryResponseType.CacheHit, cached.ResponseType);
                Assert.Equal(new[] { "Intranet", "Sales" }, cached.Sites.Select(s => s.displayName));
                Assert.Equal(searches, server.Requests.Count(p => p.StartsWith("/_api/search/query")));
            }
        }

        [Fact]
        public void ConvergeAllWithoutSignInOrWithAFailingSearch()
        {
            int status = 403;
            using (var server = new LocalServer((r, b) => (status, status == 200 ? "<html>Sign in</html>" : "{}")))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                Assert.Null(SharePointHandler.ConvergeAll(CacheRetrieval.RebuildCache, driveId, DriveType.SharePointFullConverge).Result);
                UserDetails.DriveAuthentications[driveId] = new AuthenticationResult { AuthUrl = server.Root };
                var failed = SharePointHandler.ConvergeAll(CacheRetrieval.RebuildCache, driveId, DriveType.SharePointFullConverge).Result;
                Assert.Equal(DiscoveryResponseType.Fallback, failed.ResponseType);
                Assert.Empty(failed.Sites);

                // A sign-in page instead of the search's JSON fails the search too.
                status = 200;
                Assert.Equal(DiscoveryResponseType.Fallback, SharePointHandler.ConvergeAll(CacheRetrieval.RebuildCache, driveId, DriveType.SharePointFullConverge).Result.ResponseType);
            }
        }

        [Fact]
        public void SiteByPathFindsTheSiteAndTheLibraryOfADeepLink()
        {
            using (var server = new LocalServer((r, b) =>
            {
                string path = Uri.UnescapeDataString(r.Url.AbsolutePath);
                if (path == "/v1.0/sites/contoso.sharepoint.com:/sites/x")
                    return (200, "{\"id\":\"contoso.sharepoint.com,s1,w1\",\"displayName\":\"X\",\"name\":\"x\",\"webUrl\":\"https://contoso.sharepoint.com/sites/x\"}");
                if (path == "/v1.0/sites/contoso.sharepoint.com,s1,w1/drives")
                    return (200, "{\"value\":[{\"id\":\"d1\",\"name\":\"Documents\",\"webUrl\":\"https://contoso.sharepoint.com/sites/x/Shared%20Documents\",\"driveType\":\"documentLibrary\"},"
                        + "{\"id\":\"d2\",\"name\":\"Documents 2\",\"webUrl\":\"https://contoso.sharepoint.com/sites/x/Shared%20Documents2\",\"driveType\":\"documentLibrary\"}]}");
                return (404, "{}");
            }))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                var url = new Uri("https://contoso.sharepoint.com/sites/x/Shared%20Documents/Folder%20A");

                var site = SharePointHandler.SPSiteByPathDiscovery(url, CacheRetrieval.WithoutCache);
                Assert.Equal("contoso.sharepoint.com,s1,w1", site.id);
                Assert.Equal(new[] { "d1", "d2" }, site.doclibs.Select(d => d.id));
                Assert.Contains("/v1.0/sites/contoso.sharepoint.com:/sites/x/Shared Documents/Folder A", server.Requests);

                int asked = server.Requests.Count;
                Assert.Equal("contoso.sharepoint.com,s1,w1", SharePointHandler.SPSiteByPathDiscovery(url, CacheRetrieval.Default).id);
                Assert.Equal(asked, server.Requests.Count);

                var deep = SharePointHandler.SPSiteByPathDiscovery(url, CacheRetrieval.WithoutCache, true);
                var lib = Assert.Single(deep.doclibs);
                Assert.Equal("d1", lib.id);
                Assert.Equal(":/Folder A:", lib.deepLinkPath);

                Assert.Null(SharePointHandler.SPSiteByPathDiscovery(new Uri("https://elsewhere.example/sites/y"), CacheRetrieval.WithoutCache));
            }
        }

        [Fact]
        public void CookiePermissionCheckSendsTheCookiesAndReadsTheAnswer()
        {
            using (var server = new LocalServer((r, b) =>
                r.Cookies["FedAuth"]?.Value != "f" || r.Cookies["rtFa"]?.Value != "r" ? (401, "")
                : r.Url.AbsolutePath == "/ok" ? (200, "") : r.Url.AbsolutePath == "/signin" ? (302, "") : (403, "")))
            {
                var cookies = new SharepointCookieContainer { SharepointFedAuth = "f", SharepointRtFa = "r" };
                Assert.Equal(DrivePermission.Valid, SharePointHandler.SPCookiePermissionCheck(new Uri(server.Root, "ok"), cookies, 0));
                Assert.Equal(DrivePermission.NoCookieAvailable, SharePointHandler.SPCookiePermissionCheck(new Uri(server.Root, "signin"), cookies, 0));
                Assert.Equal(DrivePermission.BlockedBrowseDirectory, SharePointHandler.SPCookiePermissionCheck(new Uri(server.Root, "private"), cookies, 0));
                Assert.Equal(DrivePermission.NoCookieAvailable, SharePointHandler.SPCookiePermissionCheck(new Uri(server.Root, "ok"), new SharepointCookieContainer { SharepointFedAuth = "x", SharepointRtFa = "y" }, 0));
                int asked = server.Requests.Count;
                Assert.Equal(DrivePermission.NoCookieAvailable, SharePointHandler.SPCookiePermissionCheck(new Uri(server.Root, "ok"), new SharepointCookieContainer(), 0));
                Assert.Equal(asked, server.Requests.Count);
            }
        }

        [Fact]
        public void ShortcutsAreFoundThroughSearchAndKeptWhenTheirSiteLetsTheCookiesIn()
        {
            LocalServer server = null;
            string Item(string id, string siteUrl) =>
                $"{{\"id\":\"{id}\",\"driveItem\":{{\"id\":\"d{id}\",\"name\":\"Link {id}\",\"remoteItem\":{{\"id\":\"r{id}\",\"parentReference\":{{\"driveId\":\"drv{id}\"}},\"sharepointIds\":{{\"siteId\":\"site{id}\",\"siteUrl\":\"{siteUrl}\"}}}}}}}}";
            using (server = new LocalServer((r, b) =>
            {
                string path = r.Url.AbsolutePath;
                if (path == "/v1.0/search/query" && b.Contains("AddToOneDrive.MountPoint"))
                    return (200, "{\"value\":[{\"hitsContainers\":[{\"total\":3,\"moreResultsAvailable\":false,\"hits\":["
                        + "{\"resource\":{\"fields\":{\"title\":\"A\",\"uniqueid\":\"{1}\"}}},{\"resource\":{\"fields\":{\"title\":\"Own\",\"uniqueid\":\"{2}\"}}},{\"resource\":{\"fields\":{\"title\":\"Closed\",\"uniqueid\":\"{3}\"}}}]}]}]}");
                if (path == "/v1.0/me/drive/list/items/1") return (200, Item("1", server.Root + "sites/a"));
                if (path == "/v1.0/me/drive/list/items/2") return (200, Item("2", "https://contoso-my.sharepoint.com/personal/ann"));
                if (path == "/v1.0/me/drive/list/items/3") return (200, Item("3", server.Root + "sites/closed"));
                if (path.StartsWith("/v1.0/sites/site")) return (200, "{\"id\":\"lib\",\"name\":\"Documents\",\"webUrl\":\"" + server.Root + "sites/x/Shared%20Documents\"}");
                if (path == "/sites/a" && r.Cookies["FedAuth"]?.Value == "f") return (200, "");
                return (403, "{}");
            }))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                GeneralSettings.myShortcutConfigPath = Path.Combine(dir, "shortcuts.json");
                UserDetails.RootInfo = new ODRootInfo { sharepointIds = new SharepointIds { siteUrl = "https://contoso-my.sharepoint.com/personal/ann" } };
                UserDetails.DriveAuthentications[driveId] = new AuthenticationResult { AuthUrl = server.Root, Cookies = new SharepointCookieContainer { SharepointFedAuth = "f", SharepointRtFa = "r" } };

                var found = OneDriveHandler.ShortcutConvergeDiscovery(CacheRetrieval.ForceNewAccessAndCache, driveId);
                Assert.Equal(DiscoveryResponseType.DiscoverUsingCache, found.ResponseType);
                var site = Assert.Single(found.shortcuts);
                Assert.Equal(("site1", "Link 1", "Link 1"), (site.id, site.name, site.doclibs[0].name));

                var cached = OneDriveHandler.ShortcutConvergeDiscovery(CacheRetrieval.Default, driveId);
                Assert.Equal(DiscoveryResponseType.UseCacheByDefault, cached.ResponseType);
                Assert.Equal("site1", Assert.Single(cached.shortcuts).id);
            }
        }

        [Fact]
        public void OneDriveBeingSetUpIsAskedAgainAfterAFailedAnswer()
        {
            // The found address is kept in the product key's CachedODUrl value, put back afterwards.
            object cached;
            bool hadKey;
            using (var key = Registry.CurrentUser.OpenSubKey(StartupSettings.ProductKey)) { hadKey = key != null; cached = key?.GetValue("CachedODUrl"); }
            int asked = 0;
            using (var server = new LocalServer((r, b) => ++asked == 1 ? (200, "{}") : asked == 2 ? (404, "{}")
                : (200, "{\"webUrl\":\"https://contoso-my.sharepoint.com/personal/ann/Documents\",\"sharepointIds\":{\"siteUrl\":\"https://contoso-my.sharepoint.com/personal/ann\"}}")))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                try
                {
                    var root = OneDriveHandler.ODDiscovery(new Uri("https://contoso-my.sharepoint.com/"), CacheRetrieval.ForceNewAccessAndCache);
                    Assert.Equal("https://contoso-my.sharepoint.com/personal/ann/Documents", root.webUrl);
                }
                finally
                {
                    UserDetails.CachedODUrl = null;
                    if (!hadKey) Registry.CurrentUser.DeleteSubKeyTree(StartupSettings.ProductKey, false);
                    else using (var key = Registry.CurrentUser.OpenSubKey(StartupSettings.ProductKey, true))
                        if (cached == null) key.DeleteValue("CachedODUrl", false); else key.SetValue("CachedODUrl", cached);
                }
            }
        }

        [Fact]
        public void TeamsComeWithTheirChannelLibrariesAndPrivateChannelSites()
        {
            const string team = "11111111-1111-1111-1111-111111111111";
            string Folder(string drive) => $"{{\"webUrl\":\"https://contoso.sharepoint.com/sites/sales/{drive}\",\"parentReference\":{{\"driveId\":\"{drive}\",\"driveType\":\"documentLibrary\"}}}}";
            using (var server = new LocalServer((r, b) =>
            {
                string path = r.Url.AbsolutePath;
                if (path == "/_api/search/query")
                    return (200, "{\"PrimaryQueryResult\":{\"RelevantResults\":{\"RowCount\":1,\"TotalRows\":1,\"Table\":{\"Rows\":[" + Row("Sales", "https://contoso.sharepoint.com/sites/sales", "GROUP", team) + "]}}}}");
                if (path == "/v1.0/me/JoinedTeams") return (200, $"{{\"value\":[{{\"id\":\"{team}\",\"displayName\":\"Sales\",\"isArchived\":false}}]}}");
                if (path == $"/v1.0/teams/{team}/channels")
                    return (200, "{\"value\":[{\"id\":\"c1\",\"displayName\":\"General\",\"membershipType\":\"standard\"},{\"id\":\"c2\",\"displayName\":\"Board\",\"membershipType\":\"private\"},{\"id\":\"c3\",\"displayName\":\"Hidden\",\"membershipType\":\"private\"}]}");
                if (path.StartsWith($"/v1.0/teams/{team}/channels/c")) return (200, Folder("drive-" + path.Split('/')[5]));
                if (path == "/v1.0/drives/drive-c2") return (200, "{\"sharePointIds\":{\"siteId\":\"s2\",\"siteUrl\":\"https://contoso.sharepoint.com/sites/sales-board\",\"webId\":\"w2\"}}");
                return (403, "{}");
            }))
            {
                AzureEndpoints.GraphEndpoint = server.Root;
                GeneralSettings.myMSTeamsConfigPath = Path.Combine(dir, "teams.json");
                UserDetails.DriveAuthentications[driveId] = new AuthenticationResult { AuthUrl = server.Root, Cookies = new SharepointCookieContainer { SharepointFedAuth = "f", SharepointRtFa = "r" } };

                var found = TeamSiteHandler.MSTeamConvergeDiscovery(CacheRetrieval.RebuildCache, driveId);
                Assert.Equal(DiscoveryResponseType.Rebuilt, found.ResponseType);
                var channels = Assert.Single(found.Teams).MSTeamInfo.channels;
                Assert.Equal(new[] { "General", "Board" }, channels.Select(c => c.name));
                Assert.Equal(("drive-c1", false), (channels[0].id, channels[0].isPrivate));
                Assert.Equal(("contoso.sharepoint.com,s2,w2", true), (channels[1].nonStandardChannelSPSiteId, channels[1].isPrivate));
                Assert.True(File.Exists(GeneralSettings.myMSTeamsConfigPath));
            }
        }
    }
}
