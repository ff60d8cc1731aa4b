using LANLALOR.CDM.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FENDAVIO.Helper
{
    /// <summary>
    /// SharePoint discovery: all sites through the SharePoint search REST API (joined with the
    /// user's Teams from Graph), a site and its libraries by path through Graph, and the cookie
    /// check of a drive. Results are kept in the cache files named in GeneralSettings.
    /// </summary>
    internal static class SharePointHandler
    {
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);
        private const string searchSelect = "Title,Path,ParentLink,WebTemplate,SiteId,WebId,ContentClass,GroupId";

        /// <summary>Modes that must not answer from a cache file.</summary>
        private static bool UseCache(CacheRetrieval cacheMode) =>
            cacheMode != CacheRetrieval.WithoutCache && cacheMode != CacheRetrieval.ForceNewAccessAndCache && cacheMode != CacheRetrieval.RebuildCache;

        /// <summary>
        /// The sites of a converged drive: SharePoint sites only for SPConverge, sites and Teams
        /// otherwise (only Teams under FullConverge_ShowOnlyTeams). Channel sites and, unless
        /// FullConverge_ShowArchiveTeams, archived Teams are left out. Null when the drive has no
        /// sign-in; a Fallback response with no sites when discovery fails.
        /// </summary>
        internal static async Task<SPConvergeDiscoveryResponse> ConvergeAll(CacheRetrieval cacheMode, Guid lanlalorId, DriveType spType)
        {
            AuthenticationResult auth = null;
            UserDetails.DriveAuthentications?.TryGetValue(lanlalorId, out auth);
            if (UserDetails.AzureAccessToken == null || auth?.AuthUrl == null)
            {
                log.Entry(39325, EventLogEntryType.Information, true, null);
                return null;
            }

            string path = spType == DriveType.SharePointSiteConverge ? GeneralSettings.mySPConvergeConfigPath : GeneralSettings.myFullConvergeConfigPath;
            SPConvergeDiscoveryResponse resp = new SPConvergeDiscoveryResponse();
            if (UseCache(cacheMode))
            {
                CacheResponse cache = MappingHandler.getMyCache(path);
                if (cache?.Cache != null && cache.Cache.Count > 0)
                {
                    resp.ResponseType = DiscoveryResponseType.CacheHit;
                    resp.Sites = cache.Cache;
                    resp.RebuildCache = cache.RebuildRequired;
                    return resp;
                }
                if (cacheMode == CacheRetrieval.CacheOnly) return resp;
            }

            List<SPSite> allSites = await GetAllSPSites(auth.AuthUrl, cacheMode);
            if (allSites == null)
            {
                resp.ResponseType = DiscoveryResponseType.Fallback;
                return resp;
            }
            bool showArchived = FlagsHelper.IsSet(ListConvergeSettings.FullConverge_ShowArchiveTeams, GeneralSettings.ListConvergeOptions);
            bool onlyTeams = FlagsHelper.IsSet(ListConvergeSettings.FullConverge_ShowOnlyTeams, GeneralSettings.ListConvergeOptions);
            resp.Sites = allSites.Where(s => s.webTemplate != "TEAMCHANNEL"
                && (spType == DriveType.SharePointSiteConverge ? !s.IsTeam : (!onlyTeams || s.IsTeam))
                && !(s.IsTeam && (s.MSTeamInfo?.isArchived ?? false) && !showArchived)).ToList();
            resp.ResponseType = DiscoveryResponseType.Rebuilt;
            await OneDriveHandler.SaveMyCacheOD(MappingHandler.SaveMyCacheLocal(resp.Sites, path), path);
            return resp;
        }

        /// <summary>
        /// Every site and subsite the user can reach, from the SharePoint search API on the host
        /// of authUrl (all pages), each marked IsTeam with its MSTeamInfo when its group is one of
        /// the user's joined Teams. Kept in mySPSitesConfigPath. Null when the search fails.
        /// </summary>
        internal static async Task<List<SPSite>> GetAllSPSites(Uri authUrl, CacheRetrieval cacheMode)
        {
            if (UseCache(cacheMode))
            {
                CacheResponse cache = MappingHandler.getMyCache(GeneralSettings.mySPSitesConfigPath);
                if (cache?.Cache != null && cache.Cache.Count > 0) return cache.Cache;
            }

            Uri root = new Uri(authUrl.GetLeftPart(UriPartial.Authority) + "/");
            GetSharePointAuth(root, out AuthenticationHeaderValue header, out CookieContainer cookies);
            Dictionary<string, string> accept = new Dictionary<string, string> { { "Accept", "application/json;odata=nometadata" } };
            List<SPSite> sites = new List<SPSite>();
            for (int startRow = 0; ;)
            {
                string route = $"_api/search/query?querytext='contentclass:STS_Site OR contentclass:STS_Web'&selectproperties='{searchSelect}'&trimduplicates=false&rowlimit=500&startrow={startRow}";
                HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(root, route, HttpMethod.Get, false, header, cookies, null, null, accept);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    log.Entry(33333, EventLogEntryType.Warning, false, $"SharePoint search failed on {root}: {response.StatusCode}");
                    return null;
                }
                SharepointSearchRelevantResult results;
                try
                {
                    results = JsonConvert.DeserializeObject<SharepointSearchResult>(response.Contents)?.PrimaryQueryResult?.RelevantResults;
                }
                catch (JsonException ex)
                {
                    // A sign-in page answers with 200 when the cookies are no longer accepted.
                    log.Entry(33333, EventLogEntryType.Warning, false, $"SharePoint search failed on {root}: {ex.Message}");
                    return null;
                }
                foreach (SharepointSearchResultRow row in results?.Table?.Rows ?? new List<SharepointSearchResultRow>())
                {
                    SharePointQuery q = ToQuery(row);
                    if (string.IsNullOrEmpty(q.Url)) continue;
                    Uri webUrl = new Uri(q.Url);
                    sites.Add(new SPSite
                    {
                        id = $"{webUrl.Host},{q.SiteId},{q.WebId}",
                        webId = q.WebId,
                        webUrl = q.Url,
                        webTemplate = q.WebTemplate,
                        displayName = q.Title,
                        name = q.Title,
                        isRoot = webUrl.AbsolutePath == "/",
                        MSGroupInfo = Guid.TryParse(q.GroupId, out Guid groupId) && groupId != Guid.Empty ? new MSGroup { id = q.GroupId } : null
                    });
                }
                startRow += results?.RowCount ?? 0;
                if (results == null || results.RowCount == 0 || startRow >= results.TotalRows) break;
            }

            List<MSTeam> teams = await TeamSiteHandler.GetMyMSTeams();
            foreach (SPSite site in sites.Where(s => s.MSGroupInfo != null))
            {
                site.MSTeamInfo = teams?.FirstOrDefault(t => string.Equals(t.groupId, site.MSGroupInfo.id, StringComparison.OrdinalIgnoreCase));
                site.IsTeam = site.MSTeamInfo != null;
                if (site.IsTeam) site.MSTeamInfo.isJoined = true;
            }
            log.Entry(33333, EventLogEntryType.Information, true, $"{sites.Count} sites found on {root}");
            MappingHandler.SaveMyCacheLocal(sites, GeneralSettings.mySPSitesConfigPath);
            return sites;
        }

        /// <summary>
        /// The site that holds siteUrl, found through Graph by trying the path and then each
        /// shorter one, with its libraries. With deepLink only the library that siteUrl points
        /// into is kept, its deepLinkPath set to the rest of the path (":/folder:"), and doclibs is
        /// null when no library holds the URL. Found sites are kept in mySPSiteByNameConfigPath.
        /// </summary>
        internal static SPSite SPSiteByPathDiscovery(Uri siteUrl, CacheRetrieval cacheMode, bool deepLink = false)
        {
            if (UseCache(cacheMode))
            {
                SPSite cached = MappingHandler.getMyCacheSBNLocal(siteUrl, GeneralSettings.mySPSiteByNameConfigPath);
                if (cached != null) return cached;
                if (cacheMode == CacheRetrieval.CacheOnly) return null;
            }

            AuthenticationHeaderValue auth = new AuthenticationHeaderValue("Bearer", UserDetails.AzureAccessToken);
            string[] segments = siteUrl.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            SPSite site = null;
            for (int n = segments.Length; n >= 0 && site == null; n--)
            {
                string route = $"/v1.0/sites/{siteUrl.Host}" + (n > 0 ? ":/" + string.Join("/", segments.Take(n)) : "");
                HttpClientResponse response = HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint, route, HttpMethod.Get, false, auth).GetAwaiter().GetResult();
                if (response.StatusCode == HttpStatusCode.OK) site = JSONSerializer<SPSite>.Deserialize(response.Contents);
            }
            if (site == null)
            {
                log.Entry(33333, EventLogEntryType.Warning, true, $"No site found for {siteUrl}");
                return null;
            }

            site.originalPathLookup = siteUrl;
            site.doclibs = GetSPDocLibs(site).GetAwaiter().GetResult();
            site.EvaluatedDocLib = true;
            if (deepLink && site.doclibs != null)
            {
                string target = Uri.UnescapeDataString(siteUrl.AbsoluteUri).TrimEnd('/');
                SPDocLib lib = site.doclibs.Select(d => new { d, url = Uri.UnescapeDataString(d.webUrl ?? "").TrimEnd('/') })
                    .Where(x => x.url.Length > 0 && target.StartsWith(x.url, StringComparison.OrdinalIgnoreCase) && (target.Length == x.url.Length || target[x.url.Length] == '/'))
                    .OrderByDescending(x => x.url.Length).Select(x => { string rest = target.Substring(x.url.Length); x.d.deepLinkPath = rest.Length > 0 ? ":" + rest + ":" : null; return x.d; })
                    .FirstOrDefault();
                site.doclibs = lib == null ? null : new List<SPDocLib> { lib };
            }
            MappingHandler.SaveSPSiteByNameFile(site);
            return site;
        }

        /// <summary>The document libraries of a site from Graph (all pages), or null when there are none or the call fails.</summary>
        internal static async Task<List<SPDocLib>> GetSPDocLibs(SPSite site)
        {
            AuthenticationHeaderValue auth = new AuthenticationHeaderValue("Bearer", UserDetails.AzureAccessToken);
            List<SPDocLib> doclibs = new List<SPDocLib>();
            Uri next = new Uri(AzureEndpoints.GraphEndpoint, $"/v1.0/sites/{site.id}/drives");
            while (next != null)
            {
                HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(next, null, HttpMethod.Get, false, auth);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    log.Entry(33333, EventLogEntryType.Warning, true, $"Libraries of {site.webUrl}: {response.StatusCode}");
                    return null;
                }
                SPDocLibsResponse page = JSONSerializer<SPDocLibsResponse>.Deserialize(response.Contents);
                foreach (SPDocLib lib in page?.value ?? new SPDocLib[0])
                {
                    lib.CDMRelayId = Guid.NewGuid().ToString();
                    doclibs.Add(lib);
                }
                next = string.IsNullOrEmpty(page?.nextLink) ? null : new Uri(page.nextLink);
            }
            return doclibs.Count > 0 ? doclibs : null;
        }

        /// <summary>
        /// Opens url with the drive's FedAuth and rtFa cookies, without following redirects: 200
        /// is Valid, a redirect (to sign-in) or 401 means the cookies are not taken, anything
        /// else (403, 404, …) blocks browsing. A failed connection is tried again up to
        /// MsalAuthManager.MaxRetryCount times.
        /// </summary>
        internal static DrivePermission SPCookiePermissionCheck(Uri url, SharepointCookieContainer cookies, int retry)
        {
            if (string.IsNullOrEmpty(cookies?.SharepointFedAuth) || string.IsNullOrEmpty(cookies.SharepointRtFa))
                return DrivePermission.NoCookieAvailable;
            try
            {
                HttpStatusCode status = HttpUtility.SendHttpRequestRetry(url, null, HttpMethod.Get, false, null, CookieJar(url, cookies)).GetAwaiter().GetResult().StatusCode;
                log.Entry(33333, EventLogEntryType.Information, true, $"Cookie check {url}: {status}");
                if (status == HttpStatusCode.OK) return DrivePermission.Valid;
                if (status == HttpStatusCode.Unauthorized || ((int)status >= 300 && (int)status < 400)) return DrivePermission.NoCookieAvailable;
                return DrivePermission.BlockedBrowseDirectory;
            }
            catch (Exception ex)
            {
                log.Entry(33333, EventLogEntryType.Warning, true, $"Cookie check {url}: {ex.Message}");
                return retry < MSAL.MsalAuthManager.MaxRetryCount ? SPCookiePermissionCheck(url, cookies, retry + 1) : DrivePermission.BlockedBrowseDirectory;
            }
        }

        /// <summary>The SharePoint token and cookies that sign-in got for this host, if any.</summary>
        private static void GetSharePointAuth(Uri root, out AuthenticationHeaderValue header, out CookieContainer cookies)
        {
            AuthenticationResult auth = UserDetails.DriveAuthentications?.Values.FirstOrDefault(a => a?.AuthUrl != null && a.AuthUrl.Host.Equals(root.Host, StringComparison.OrdinalIgnoreCase));
            header = string.IsNullOrEmpty(auth?.SPOAuthToken?.SPOToken) ? null : new AuthenticationHeaderValue("Bearer", auth.SPOAuthToken.SPOToken);
            cookies = string.IsNullOrEmpty(auth?.Cookies?.SharepointFedAuth) ? null : CookieJar(root, auth.Cookies);
        }

        /// <summary>The FedAuth and rtFa cookies of a sign-in, to send to uri.</summary>
        private static CookieContainer CookieJar(Uri uri, SharepointCookieContainer cookies)
        {
            CookieContainer jar = new CookieContainer();
            jar.Add(uri, new Cookie("FedAuth", cookies.SharepointFedAuth));
            jar.Add(uri, new Cookie("rtFa", cookies.SharepointRtFa ?? ""));
            return jar;
        }

        private static SharePointQuery ToQuery(SharepointSearchResultRow row)
        {
            Dictionary<string, string> cells = (row.Cells ?? new List<SharepointSearchProperty>()).GroupBy(c => c.Key).ToDictionary(g => g.Key, g => g.First().Value);
            string Cell(string key) => cells.TryGetValue(key, out string value) ? value : null;
            return new SharePointQuery
            {
                Title = Cell("Title"),
                Url = Cell("Path"),
                ParentLink = Cell("ParentLink"),
                WebTemplate = Cell("WebTemplate"),
                SiteId = Cell("SiteId"),
                WebId = Cell("WebId"),
                ContentClass = Cell("ContentClass"),
                GroupId = Cell("GroupId")
            };
        }
    }
}
