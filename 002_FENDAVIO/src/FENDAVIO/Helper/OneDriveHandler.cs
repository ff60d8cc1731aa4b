using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using LANLALOR.CDM.Models;
using FENDAVIO.Extensions;
using FENDAVIO.Language;
using FENDAVIO.Model;
using DriveType = LANLALOR.CDM.Models.DriveType;
using Logger;
using Microsoft.Win32;

namespace FENDAVIO.Helper
{
    /// <summary>
    /// Static helper with no instance state; the logger is its only field, and every method works
    /// through static settings and user details.
    /// </summary>
    class OneDriveHandler
    {
        /// <summary>
        /// One logger for the whole class, tagged with the CloudDriveMapper source; each entry
        /// carries a numeric event ID followed by a detail string.
        /// </summary>
        private static readonly EventLogger log = new(LogSource.CloudDriveMapper);

        /// <summary>
        /// Gets the drive root with only sharepointIds and webUrl selected, and has three outcomes.
        /// On 200 with a webUrl, it returns the parsed info. On 200 without one, or when parsing
        /// fails, it returns a placeholder whose webUrl is "{Provision}", which ODDiscovery polls
        /// on. On any other status it returns null.
        /// </summary>
        private static async Task<ODRootInfo> GetODURL()
        {
            //https://learn.microsoft.com/en-us/graph/api/driveitem-get?view=graph-rest-1.0&tabs=http
            string endpoint =
                $"{"/v1.0/me/drive/root"}?$select=SharepointIds,webUrl";
            // The token is read when the call is made, so each request carries whatever token
            // UserDetails holds at that moment.
            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);
            ODRootInfo ODURL = null;

            // Build the metadata object model
            ODRootInfo webUrlResponse;

            // The raw access token goes into the log only when IncludeAuthInfoInLogs is set;
            // otherwise a masked string is logged under the same event ID.
            if (GeneralSettings.IncludeAuthInfoInLogs)
                log.Entry(39653, EventLogEntryType.Information, true,
                    UserDetails.AzureAccessToken ?? "");
            else
                log.Entry(39653, EventLogEntryType.Information, true,
                    " - *****");

            // Make request
            HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(
                AzureEndpoints.GraphEndpoint,
                endpoint, HttpMethod.Get, false, authHeader);

            // Only 200 is examined; every other status skips to the warning below and ends with a
            // null result.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                webUrlResponse = null;
                // A parse failure is logged and swallowed, which leaves webUrlResponse null so
                // that the placeholder branch below runs.
                try
                {
                    webUrlResponse = JSONSerializer<ODRootInfo>.Deserialize(response.Contents);
                }
                catch (Exception ex)
                {
                    log.Entry(39606, EventLogEntryType.Warning, false,
                        ex.Message + @" / Resp: " + response?.Contents);
                }

                //add 2-19-25
                if (webUrlResponse?.webUrl != null)
                {
                    if (webUrlResponse.sharepointIds.siteUrl.Contains("'"))
                        webUrlResponse.webUrl = webUrlResponse.webUrl.ToLowerInvariant().Replace(
                            webUrlResponse.sharepointIds.siteUrl.ToLowerInvariant().Replace("'", "%27"),
                            webUrlResponse.sharepointIds.siteUrl.ToLowerInvariant());
                    return webUrlResponse;
                }
                else
                {
                    // On a 200 answer with no usable webUrl, the caller gets this marker instead
                    // of null, so it can tell "answered but empty" apart from a failed request.
                    ODURL = new();
                    ODURL.webUrl = "{Provision}";
                    return ODURL;
                }

            }

            //failure routine added for metadata determination

            log.Entry(39318, EventLogEntryType.Warning, false,
                $"{response.StatusCode} / {response.Contents}");

            // ODURL is still null here, so a non-OK status returns null.
            return ODURL;
        }

        /// <summary>
        /// Lists the organization's verified domains and returns the name of the first one flagged
        /// isInitial in the first organization entry. It returns null when parsing fails, when the
        /// first entry has no verifiedDomains, when no domain is initial, or when the status is not
        /// 200 (after logging).
        /// </summary>
        public static async Task<string> GetTenant()
        {
            //https://learn.microsoft.com/en-us/graph/api/organization-list?view=graph-rest-1.0&tabs=http
            string endpoint = $"/v1.0/organization?$select=verifiedDomains";
            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);

            string InitialDomain = null;

            // Build the metadata object model
            MSTenantResponse orgResponse;
            if (GeneralSettings.IncludeAuthInfoInLogs)
                log.Entry(39654, EventLogEntryType.Information, true,
                    UserDetails.AzureAccessToken ?? "");
            else
                log.Entry(39654, EventLogEntryType.Information, true,
                    " - *****");

            // Make request
            HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(
                AzureEndpoints.GraphEndpoint,
                endpoint, HttpMethod.Get, false, authHeader);

            // The failure branch only logs; InitialDomain keeps its null value and is returned
            // below.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                orgResponse = null;
                // A parse error is logged and leaves orgResponse null, which the check below turns
                // into a null return.
                try
                {
                    orgResponse = JSONSerializer<MSTenantResponse>.Deserialize(response.Contents);
                }
                catch (Exception ex)
                {
                    log.Entry(39606, EventLogEntryType.Warning, false,
                        ex.Message + @" / Resp: " + response?.Contents);
                }

                //add 2-19-25
                if (orgResponse?.value != null && orgResponse.value.FirstOrDefault()
                        .verifiedDomains != null)
                    InitialDomain = orgResponse.value.FirstOrDefault().verifiedDomains
                        .FirstOrDefault(x => x.isInitial)
                        ?.name;
                else
                    return null;
            }
            else
            {
                //failure routine added for metadata determination

                log.Entry(39318, EventLogEntryType.Warning, false,
                    $"{response.StatusCode} / {response.Contents}");
            }

            // Holds the initial domain's name, or null if none of the domains was marked initial.
            return InitialDomain;
        }

        /// <summary>
        /// Resolves the user's OneDrive root URL in this order: the cached value, then Graph, then
        /// polling while Graph answers with the "{Provision}" marker, and finally currentUri as a
        /// fallback. It blocks the calling thread. In the worst case that is one 10 s sleep plus
        /// 100 more inside the loop, about 1010 s in all. The fallback results are never cached;
        /// only a real URL is stored.
        /// </summary>
        internal static ODRootInfo ODDiscovery(Uri currentUri, CacheRetrieval cacheRetrieval = CacheRetrieval.Default)
        {
            //https://learn.microsoft.com/en-us/graph/api/driveitem-get?view=graph-rest-1.0&tabs=http

            log.Entry(34301, EventLogEntryType.Information, true, null);

            //add 2-19-25
            if (!string.IsNullOrEmpty(UserDetails.CachedODUrl) && UserDetails.IsAuthenticated &&
                   cacheRetrieval != CacheRetrieval.ForceNewAccessAndCache)
            {
                string[] info = UserDetails.CachedODUrl.Split('|');
                // The entry is used only when it splits into exactly two parts and the second part
                // equals the current username exactly, with case counted; an entry written for
                // another user falls through to a fresh lookup.
                if (info.Count() == 2 && info[1].ToString() == UserDetails.Username)
                {
                    string cachedODUrl = info[0];
                    log.Entry(39468, EventLogEntryType.Information, true, cachedODUrl ?? "");
                    // On a cache hit only webUrl is filled in; sharepointIds and the other members
                    // stay unset.
                    ODRootInfo result = new()
                    {
                        webUrl = cachedODUrl
                    };
                    return result;
                }
            }

            ODRootInfo webUrlResponse = null;
            try
            {
                // This blocks on the async call. Any exception is logged and leaves webUrlResponse
                // null, which the next check handles.
                webUrlResponse = GetODURL().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                log.Entry(39319, EventLogEntryType.Error, false,
                    ex.Message ?? "");
                
            }

            // A null result (non-OK status or exception) or an empty URL falls back to the
            // caller's currentUri, and nothing is cached.
            if (string.IsNullOrEmpty(webUrlResponse?.webUrl))
            {
                log.Entry(39607,
                    EventLogEntryType.Warning, false, "");

                return new ODRootInfo { webUrl = $"{currentUri}" };
            }
            
            if (webUrlResponse.webUrl.Equals("{Provision}"))
            {
                // 100 retries of 10 seconds each; the logged figure, loopCount * 10, is that wait
                // in seconds (1000).
                int loopCount = 100;
                log.Entry(39255, EventLogEntryType.Warning, false,
                    $" {loopCount * 10}");
                int i = 0;
                // Sets the shared status message shown while the wait runs.
                Messages.CurrentMsg = Resource.MessagesCurrentMsg6;
                Thread.Sleep(new TimeSpan(0, 0, 10));
                // The condition runs i from 0 to 100 inclusive, so GetODURL is called up to 101
                // more times, and the loop does not exit early once a real URL arrives.
                while (i <= loopCount)
                {
                    // GetODURL returns null on a non-OK status; the last answer is then kept, so a
                    // failed retry counts as one more "{Provision}" (or keeps the URL already had).
                    webUrlResponse = GetODURL().GetAwaiter().GetResult() ?? webUrlResponse;
                    // There is no sleep after the last attempt, and none once a real URL has been
                    // returned.
                    if (webUrlResponse.webUrl.Equals("{Provision}") && i != loopCount)
                        Thread.Sleep(new TimeSpan(0, 0, 10));
                    i++;
                }

                // Still the marker after every retry: fall back to currentUri without caching the
                // marker.
                if (webUrlResponse.webUrl.Equals("{Provision}"))
                {
                    log.Entry(39256, EventLogEntryType.Warning, false, null);
                    return new ODRootInfo { webUrl = $"{currentUri}" };
                }
            }
            // Only a real URL reaches this point. The in-memory copy holds the bare URL; the
            // registry copy below gets the username suffix.
            UserDetails.CachedODUrl = webUrlResponse.webUrl;
            
            //save to registry
            try
            {
                // Opens the key under HKEY_CURRENT_USER for writing. If the key does not exist, it
                // is created and then reopened with the same permission check.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey("software\\TelmeMex\\CloudDriveMapper",
                RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (regKey == null)
                {
                    Registry.CurrentUser.CreateSubKey("software\\TelmeMex\\CloudDriveMapper");
                    regKey = Registry.CurrentUser.OpenSubKey("software\\TelmeMex\\CloudDriveMapper",
                    RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                // Stored as "url|username", the form the cache check at the top of this method
                // parses.
                regKey.SetValue("CachedODUrl", UserDetails.CachedODUrl + "|" + UserDetails.Username, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                // A registry failure is only logged; the in-memory cache is already set and the
                // URL is still returned.
                log.Entry(39469, EventLogEntryType.Warning, false,
                    ex.Message ?? "");
            }
            

            log.Entry(39291, EventLogEntryType.Information, false,
                webUrlResponse.webUrl ?? "");
            return webUrlResponse;
        }
        /// <summary>
        /// Sends path unchanged as a Graph-relative GET endpoint and returns the item's webUrl, or
        /// null on any non-200 status. Deserialization is not wrapped, so a malformed body throws
        /// to the caller.
        /// </summary>
        internal static async Task<string> GetPreviewLink(string path)
        {
            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);
            string endpoint = path;

            HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint,
                endpoint, HttpMethod.Get, false, authHeader);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                DriveItem resp = JSONSerializer<DriveItem>.Deserialize(response.Contents);
                return resp?.webUrl;
            }
            return null;
        }
        /// <summary>
        /// Builds the list of SPSite entries for the user's OneDrive shortcut libraries. It needs
        /// an access token and both SharePoint cookies (FedAuth and RtFa) in the
        /// DriveAuthentications entry for lanlalorId; without them it returns null. Every mode
        /// other than ForceNewAccessAndCache tries the local cache first. CacheOnly stops there,
        /// and the rebuild path searches, resolves, checks permissions and saves.
        /// </summary>
        internal static ShortcutConvergeDiscoveryResponse ShortcutConvergeDiscovery(CacheRetrieval cacheMode, Guid lanlalorId)
        {
            // Check global Microsoft Graph connection
            AuthenticationResult driveAuth = null;
            // TryGetValue leaves driveAuth null when there is no entry, and the null-conditional
            // chains below then treat the cookies as missing.
            UserDetails.DriveAuthentications?.TryGetValue(lanlalorId, out driveAuth);

            if ((UserDetails.AzureAccessToken == null) |
                string.IsNullOrEmpty(driveAuth?.Cookies?.SharepointFedAuth) |
                string.IsNullOrEmpty(driveAuth?.Cookies?.SharepointRtFa))
            {
                log.Entry(39325, EventLogEntryType.Information, true, null);
                return null;
            }

            log.Entry(39655, EventLogEntryType.Information, true, null);

            //New CacheDiscovery via Azure
            ShortcutConvergeDiscoveryResponse convergeResponse = new();
            List<SPSite> shortcuts = null;

            //Check Primary iaccdmshortcuts.json path first... if available then load, if not then proceed with building cache
            if (cacheMode != CacheRetrieval.ForceNewAccessAndCache)
            {
                // Reads the primary shortcut cache file through MappingHandler on the thread pool
                // and blocks until it finishes.
                CacheResponse cacheResponse = Task.Run(() => MappingHandler.getMyCache(GeneralSettings.myShortcutConfigPath, true))
                    .ConfigureAwait(false).GetAwaiter().GetResult();
                
                shortcuts = cacheResponse?.Cache;
                // A non-empty cache is returned as is, with the cache's RebuildRequired flag
                // passed on in RebuildCache.
                if (shortcuts != null && shortcuts.Count() > 0)
                {
                    convergeResponse.ResponseType = DiscoveryResponseType.UseCacheByDefault;
                    convergeResponse.shortcuts = shortcuts;
                    convergeResponse.RebuildCache = cacheResponse.RebuildRequired;
                    return convergeResponse;
                }

                // CacheOnly never falls through to a rebuild; an empty or missing cache is
                // reported as NoShortcuts.
                if (cacheMode == CacheRetrieval.CacheOnly)
                {
                    // For cache only version, do not rebuild cache if it does not exist...
                    convergeResponse.ResponseType = DiscoveryResponseType.NoShortcuts;
                    return convergeResponse;
                }

                log.Entry(39746,
                    EventLogEntryType.Information, true, null);
            }

            if (cacheMode != CacheRetrieval.CacheOnly)
            {
                Messages.CurrentMsg = Resource.MessagesCurrentMsg7;

                //get Access Token for Microsoft Graph
                AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);

                if (GeneralSettings.IncludeAuthInfoInLogs)
                    log.Entry(39656,
                        EventLogEntryType.Information, true, UserDetails.AzureAccessToken ?? "");
                else
                    log.Entry(39656,
                        EventLogEntryType.Information, true, " - *****");


                // GetAllODLinks returns null when the search reports no hits, so a null list and
                // an empty list both end here with null, and no cache is written.
                List<DriveItem> allLinks = GetAllODLinks(authHeader).GetAwaiter()
                    .GetResult();
                if (allLinks == null || allLinks.Count == 0)
                {
                    return null;
                }

                log.Entry(39657, EventLogEntryType.Information, true,
                    $" {allLinks.Count}");


                foreach (DriveItem link in allLinks)
                {

                    // The list is created on the first link, so it is never null after the loop;
                    // if every link is skipped, an empty list is still saved and returned.
                    if (shortcuts == null)
                    {
                        shortcuts = new List<SPSite>();
                    }

                    try
                    {
                        // Addresses the shortcut's target item inside its own site and drive,
                        // built from the link's remoteItem. If remoteItem or its members are null,
                        // this line throws, the outer catch logs it, and only that link is
                        // skipped.
                        string endpoint =
                            $"{"/v1.0/sites"}/{link.remoteItem.sharepointIds.siteId}/drives/{link.remoteItem.parentReference.driveId}/items/{link.remoteItem.id}";

                        // Make request
                        HttpClientResponse response = HttpUtility.SendHttpRequestRetry(
                            AzureEndpoints.GraphEndpoint,
                            endpoint, HttpMethod.Get, false, authHeader).GetAwaiter().GetResult();

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            //deserialize to get the metadata
                            SPDocLib spLibrary = null;
                            try
                            {
                                // A parse failure is logged and leaves spLibrary null, so the
                                // check below skips the link.
                                spLibrary = JsonConvert.DeserializeObject<SPDocLib>(response.Contents);
                            }
                            catch (Exception ex)
                            {
                                log.Entry(39658, EventLogEntryType.Warning,
                                    true,
                                    " " + ex.Message);
                            }

                            //Add other relevant meta-data that is required for FriendlyMappingsToggle + re-establish proper caseing
                            //This invocation of the url does return the proper URI embedded in the link.webUrl
                            //This invocation of the url also provides the necessary operation context for a call to get metadata
                            if (spLibrary == null || link == null ||
                                (link?.remoteItem?.sharepointIds?.siteId == null) |
                                (link?.remoteItem?.sharepointIds?.siteUrl == null))
                                continue;
                            // Each rebuild gives the library a new relay ID.
                            spLibrary.CDMRelayId = Guid.NewGuid().ToString();
                       
                            // The library takes the shortcut's name as it appears in the user's
                            // OneDrive.
                            spLibrary.name = link.name;
                            // The site record is built from the shortcut's metadata alone, with
                            // this one library as its only doclib; the name, description and
                            // displayName fields are all set from the link's name.
                            SPSite site = new()
                            {
                                TypeOrigin = DriveType.OneDriveLibShortcuts,
                                id = link.remoteItem.sharepointIds.siteId,
                                webUrl = link.remoteItem.sharepointIds.siteUrl,
                                IsTeam = false,
                                isRoot = false,
                                name = link.name, //big assumption but ok for now (12-28-21)
                                description = link.name, //big assumption but ok for now (12-28-21)
                                displayName = link.name, //big assumption but ok for now (12-28-21)
                                doclibs = new List<SPDocLib> { spLibrary }
                            };

                            // Skip links that point into the user's own site
                            if (link.remoteItem.sharepointIds.siteUrl.StartsWith(UserDetails.RootInfo.sharepointIds.siteUrl, StringComparison.InvariantCultureIgnoreCase))
                            {
                                log.Entry(39747, EventLogEntryType.Warning,
                                   true,
                                   " " + site.name + " / " + site.webUrl);
                                continue;
                            }

                            // Check permissions (skip if failure)
                            try
                            {
                                // The site URL must parse as a Uri; a parse error, like a failure
                                // of the cookie check, lands in the catch below and skips this
                                // site.
                                Uri currentUri = new(site.webUrl);
                                DrivePermission perm = 
                                    SharePointHandler.SPCookiePermissionCheck(currentUri, driveAuth.Cookies, 0);
                                // Any result other than Valid skips the site, so only shortcuts
                                // whose check returns Valid are kept.
                                if (perm != DrivePermission.Valid)
                                {
                                    log.Entry(39748,
                                       EventLogEntryType.Warning,
                                       true,
                                       $" {perm} - {site.name} / {site.webUrl}");
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Entry(39749,
                                   EventLogEntryType.Error,
                                   true,
                                   " " + site.name + " / " + site.webUrl + ": " + ex.Message);
                                continue;
                            }

                            // Only sites that pass every check above are added.
                            shortcuts.Add(site);
                        }
                        else
                        {
                            // A non-200 answer for the target item is logged, together with its
                            // endpoint, and the link is skipped.
                            log.Entry(39750,
                                EventLogEntryType.Warning, true, $" {response.StatusCode} / {endpoint}");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Entry(39659, EventLogEntryType.Warning,
                            true,
                            " " + ex.Message);
                    }
                }

                if (shortcuts == null)
                {
                    return null;
                }
                
                // Records the rebuild time in UTC before the cache is saved.
                TimerControls.ShortcutsLastRebuild = DateTime.UtcNow;

                // Save the Shortcuts Cache
                SPSitesResponse saveResponse = MappingHandler.SaveMyCacheLocal(shortcuts, GeneralSettings.myShortcutConfigPath);
                // Blocks on the upload. SaveMyCacheOD returns without doing anything under
                // DoNotCacheInOD, and it logs its own errors, so a failed upload does not stop the
                // return.
                Task.Run(() => OneDriveHandler.SaveMyCacheOD(saveResponse, GeneralSettings.myShortcutConfigPath))
                    .ConfigureAwait(false).GetAwaiter().GetResult();

                // A rebuilt list is reported as DiscoverUsingCache, with RebuildCache left at its
                // default.
                convergeResponse.ResponseType = DiscoveryResponseType.DiscoverUsingCache;
                convergeResponse.shortcuts = shortcuts;

                log.Entry(39751, EventLogEntryType.Information, true,
                    $" {convergeResponse.shortcuts.Count()}");

                return convergeResponse;
            }
            return null;
        }

        /// <summary>
        /// Pages through search results, 100 per request, for shortcut list items, resolves each
        /// hit to its drive item, and collects those items. Paging continues while the service
        /// reports moreResultsAvailable, and stops on an exception or a non-200 page. A page whose
        /// first container has no hits, or reports a total of 0, returns null.
        /// </summary>
        internal static async Task<List<DriveItem>> GetAllODLinks(AuthenticationHeaderValue authHeader)
        {
            List<DriveItem> results = new();

            bool getResults = true;
            // A zero-based page counter passed to CallSearchAPI, which hands it to
            // SearchAPIRequestBody together with the page size of 100.
            int page = 0;

            while (getResults)
            {

                //Per documentation, bulk searches on lists are better done using search api:
                //https://learn.microsoft.com/en-us/graph/search-concept-sites#using-search-internalfiletyperesource
                //
                //This same technology is used when calling SPO REST API where the operation must be done on the head of the tenant as a search operation
                //https://learn.microsoft.com/en-us/sharepoint/dev/general-development/rest-basicqueryprops-advqueryprops
                
                HttpClientResponse response = await CallSearchAPI(authHeader, page);
                
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    SearchAPIResponse searchResponse = null;
                    try
                    {
                        searchResponse = JsonConvert.DeserializeObject<SearchAPIResponse>(response.Contents);
                        List<SearchAPIResponseHitsContainer> hitsContainer = 
                            searchResponse?.value.FirstOrDefault()?.hitsContainers;

                        // Only the first value and its first hits container are ever read.
                        if (hitsContainer == null ||
                              searchResponse.value.FirstOrDefault().hitsContainers.FirstOrDefault().total == 0 ||
                               searchResponse.value.FirstOrDefault().hitsContainers.FirstOrDefault().hits == null)
                        {
                            return null;
                        }

                        SearchAPIResponseHitsContainer container = searchResponse.value.FirstOrDefault().hitsContainers.FirstOrDefault();
                        // The next pass runs only if the service says more results exist.
                        getResults = container.moreResultsAvailable;
        
                        foreach (SearchAPIResponseHits entry in container.hits)
                        {
                            //1-8-25
                            //This has been observed where a listitem dictates an 'item' type
                            //The handling of this has not been fully realized, but it would indicate a change in implementation (?)
                            if (!string.IsNullOrEmpty(entry.resource.fields.fileType))
                                continue;

                            // Strips the GUID braces so the ID can go into the URL. Example:
                            // "{1a2b}" becomes "1a2b".
                            string uniqueId = entry.resource.fields.uniqueid.TrimStart('{').TrimEnd('}') ?? "";

                            // Resolves the hit against the user's own drive list, expanding the
                            // linked drive item.
                            string endpoint =
                            $"{"/v1.0/me/drive/list/items"}/{uniqueId}?$expand=driveitem";

                            // Make request
                            HttpClientResponse response2 = await HttpUtility.SendHttpRequestRetry(
                                AzureEndpoints.GraphEndpoint,
                                endpoint, HttpMethod.Get, false, authHeader);

                            if (response2.StatusCode == HttpStatusCode.OK)
                            {
                                ListItem oneDriveList = JsonConvert.DeserializeObject<ListItem>(response2.Contents);
                                // Items without a driveItem are logged by title and skipped.
                                if (oneDriveList == null || oneDriveList.driveItem == null)
                                {
                                    log.Entry(39752,
                                        EventLogEntryType.Information, true, $" {entry.resource.fields.title} ({uniqueId})");

                                    continue;
                                }

                                log.Entry(39753,
                                        EventLogEntryType.Information, true, $" {entry.resource.fields.title} / {oneDriveList.webUrl}");
                                // The expanded driveItem is what ShortcutConvergeDiscovery reads
                                // remoteItem from.
                                results.Add(oneDriveList.driveItem);
                                continue;
                            }

                            // A non-200 answer for one item is logged and that item dropped; the
                            // loop goes on to the next hit.
                            log.Entry(39754, EventLogEntryType.Warning, true,
                            $" {response2.StatusCode} / {endpoint}");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Entry(39660, EventLogEntryType.Warning, true,
                            $" {ex.Message}");
                        // An exception stops the paging, but the items already collected are still
                        // returned.
                        getResults = false;
                    }
                }
                else
                {
                    //if the return code is not 200 then there is an issue
                    log.Entry(39755, EventLogEntryType.Information, true, null);
                    // A non-200 search page also ends the paging and keeps the earlier results.
                    getResults = false;
                }

                // The counter is advanced after every pass, whatever its outcome.
                page++;
            }
    
            return results;
        }
        /// <summary>
        /// Builds a search request with one body, for the listItem entity type and the given page,
        /// using a query for mount-point documents with the AddToOneDrive.MountPoint ProgId and a
        /// fixed field list. It POSTs the request as JSON to the Graph search endpoint and returns
        /// the raw response without checking it.
        /// </summary>
        private static async Task<HttpClientResponse> CallSearchAPI(AuthenticationHeaderValue authHeader, int page=0)
        {
            //Per documentation, bulk searches on lists are better done using search api:
            //https://learn.microsoft.com/en-us/graph/search-concept-sites#using-search-internalfiletyperesource
            //
            //This same technology is used when calling SPO REST API where the operation must be done on the head of the tenant as a search operation
            //https://learn.microsoft.com/en-us/sharepoint/dev/general-development/rest-basicqueryprops-advqueryprops

            string entityTypes = "listItem";
            // The comma-separated field names are split into the list the request body expects.
            string fields = "title,parentid,path,ContentType,listid,uniqueid,parentreference,webUrl,sharepointIds,name,id,internalFileType,FileType";

            SearchAPIRequest request = new();
            // The arguments are the page number and a page size of 100.
            SearchAPIRequestBody requestBody = new(page, 100);
            requestBody.entityTypes = entityTypes.Split(',').ToList();
            requestBody.query = new SearchAPIRequestQuery() { querystring = "ProgId=\"AddToOneDrive.MountPoint\" ContentType=\"Document\"" };
            requestBody.fields = fields.Split(',').ToList();

            // The request's list may start out null, so it is created before the single body is
            // added.
            if (request.requests == null)
                request.requests = new List<SearchAPIRequestBody>();

            request.requests.Add(requestBody);

            //Set the API route
            string searchAPIEndpoint = $"/v1.0/search/query";
            
            //Serialize the request body and make the request
            string content = JsonConvert.SerializeObject(request);
            HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(
                AzureEndpoints.GraphEndpoint,
                searchAPIEndpoint, HttpMethod.Post, false, authHeader, null, content, "application/json");

            return response;
        }

        /// <summary>
        /// Reads the custom drive config from the app's approot folder, using the file name of the
        /// local customDriveConfigPath. It returns the drives only when the stored username matches
        /// the current user, ignoring case, and returns null otherwise or on any non-200 status.
        /// </summary>
        private static async Task<FENDAVIO.Model.CustomListResponse[]> getCustomDrives()
        {
            // When DoNotCacheInOD is set, no cloud copy is read; save and discovery return early
            // under the same flag.
            if (FlagsHelper.IsSet(MasterSettings.DoNotCacheInOD, GeneralSettings.MasterOptions))
                return null;

            //https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/files_get_content?view=odsp-graph-online
            string customConfigFilename = Path.GetFileName(GeneralSettings.customDriveConfigPath).ToString();
            // Example: a local file "custom.json" gives
            // "/v1.0/me/drive/special/approot:/custom.json:/content".
            string configEndpoint = $"{"/v1.0/me/drive/special/approot:/"}{customConfigFilename}{":/content"}";

            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);


            if (GeneralSettings.IncludeAuthInfoInLogs)
                log.Entry(39661, EventLogEntryType.Information, true,
                    UserDetails.AzureAccessToken ?? "");
            else
                log.Entry(39661, EventLogEntryType.Information, true,
                " - *****");

            // Make request
            HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint,
                configEndpoint, HttpMethod.Get, false, authHeader);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Deserialization is not wrapped here; an exception goes to the catch in
                // CustomDrivesDiscovery.
                FENDAVIO.Model.CustomListResponses customDrives = JSONSerializer<FENDAVIO.Model.CustomListResponses>.Deserialize(response.Contents);
                if (string.IsNullOrEmpty(customDrives?.username)) return null;
                if (!customDrives.username.Equals(UserDetails.Username, StringComparison.InvariantCultureIgnoreCase)) return null;
                return customDrives.CustomDrives;
            }
            return null;
        }

        /// <summary>
        /// PUTs the serialized list to the approot file as text/plain, which overwrites any
        /// existing copy. A 200 or 201 counts as success; any other status or an exception is
        /// logged and returns false.
        /// </summary>
        private static async Task<bool> postCustomDrives(FENDAVIO.Model.CustomListResponses listModel)
        {
            //https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/files_update?view=odsp-graph-online

            string configFilename = Path.GetFileName(GeneralSettings.customDriveConfigPath).ToString();
            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);

            if (GeneralSettings.IncludeAuthInfoInLogs)
                log.Entry(39662, EventLogEntryType.Information, true, UserDetails.AzureAccessToken ?? "");
            else
                log.Entry(39662, EventLogEntryType.Information, true, " - *****");

            string configEndpoint = $"{"/v1.0/me/drive/special/approot:/"}{configFilename}{":/content"}";

            JavaScriptSerializer serializer = new();
            // The serializer's default length limit is raised so that a large list still
            // serializes.
            serializer.MaxJsonLength = Int32.MaxValue;
            string content = serializer.Serialize(listModel);

            // Make request
            try
            {
                HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint,
                    configEndpoint, HttpMethod.Put, false, authHeader, null, content, "text/plain");

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    log.Entry(39377, EventLogEntryType.Information, true, null);
                    return true;
                }

                log.Entry(39378, EventLogEntryType.Warning, false,
                    $" {response.StatusCode}");
                return false;
            }
            catch (Exception ex)
            {
                log.Entry(39379, EventLogEntryType.Error, false,
                    " " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Reads the cloud copy of the custom drives, converts each entry to view data, and writes
        /// the whole set back to the local config file under the current username. It returns the
        /// list when the cloud returned an array, even an empty one, and null when the flag, a
        /// username mismatch or a failed request gave nothing, or after any exception.
        /// </summary>
        internal static List<CustomListViewData> CustomDrivesDiscovery()
        {
            //Get the custom entries
            List<CustomListViewData> customAsList = new List<CustomListViewData>();

            try
            {

                FENDAVIO.Model.CustomListResponse[] customDrives = getCustomDrives().GetAwaiter().GetResult();

                if (customDrives != null)
                {

                    foreach (FENDAVIO.Model.CustomListResponse customs in customDrives)
                    {
                        // new Uri throws on a null or malformed webUrl, and that one entry sends
                        // the whole discovery to the outer catch, which returns null. The stored
                        // integer DriveType is cast straight to DriveMapType.
                        customAsList.Add(new CustomListViewData((customs.driveLetter), customs.site, customs.library,
                            customs.friendlyName, new Uri(customs.webUrl), customs.siteid, customs.libraryid, (DriveMapType)customs.DriveType));
                    }

                    // An empty cloud array skips the local write but still returns the empty list.
                    if (customAsList.Count > 0)
                    {
                        // Write this back to be relavent
                        try
                        {
                            // Turns the view data back into response objects, one per entry and in
                            // the same order, with WebUrl written out as a string.
                            FENDAVIO.Model.CustomListResponse[] customListResponse =
                                new FENDAVIO.Model.CustomListResponse[customAsList.Count()];
                            int i = 0;
                            foreach (CustomListViewData entry in customAsList)
                            {
                                customListResponse[i] = new FENDAVIO.Model.CustomListResponse()
                                {
                                    driveLetter = entry.Drive,
                                    friendlyName = entry.FriendlyName,
                                    library = entry.Library,
                                    libraryid = entry.LibraryId,
                                    site = entry.Site,
                                    siteid = entry.SiteId,
                                    webUrl = $"{entry.WebUrl}",
                                    DriveType = ((int)entry.DriveType)
                                };
                                i++;
                            }

                            FENDAVIO.Model.CustomListResponses customListModel = new FENDAVIO.Model.CustomListResponses()
                            { CustomDrives = customListResponse };
                            customListModel.username = UserDetails.Username;

                            try
                            {
                                // Makes sure the parent folder exists; if that fails, it is logged
                                // and the write below is still tried.
                                DirectoryInfo di =
                                    Directory.CreateDirectory(Directory.GetParent(GeneralSettings.customDriveConfigPath)
                                        .ToString());
                                di.Refresh();
                            }
                            catch (Exception ex)
                            {
                                log.Entry(22222, EventLogEntryType.Warning, false,
                                    "Unable to create directory " +
                                    Directory.GetParent(GeneralSettings.customDriveConfigPath) +
                                    " with exception " + ex.Message);
                                //These next write statements will fail if folders do not exist causing breakdowns and blast zone greater than this subfollow but unable to address that
                            }

                            // append is false, so the local file is replaced rather than extended.
                            using (StreamWriter sw =
                                new StreamWriter(GeneralSettings.customDriveConfigPath, false))
                            {
                                JavaScriptSerializer serializer = new();
                                serializer.MaxJsonLength = Int32.MaxValue;
                                string json = serializer.Serialize(customListModel);
                                sw.WriteLine(json);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed local write is logged, and the list read from the cloud is
                            // still returned.
                            log.Entry(39541, EventLogEntryType.Warning, true,
                                " " + ex.Message);
                        }
                    }

                    return customAsList;
                }

                // Reached when getCustomDrives returned null.
                log.Entry(39380, EventLogEntryType.Warning, true, null);
            }
            catch (Exception ex)
            {
                log.Entry(39381, EventLogEntryType.Error, false, " " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Uploads the custom drive list unless DoNotCacheInOD is set. The success flag from
        /// postCustomDrives is discarded, and only exceptions are logged.
        /// </summary>
        internal static void SaveCustomDrives(FENDAVIO.Model.CustomListResponses listModel)
        {
            if (FlagsHelper.IsSet(MasterSettings.DoNotCacheInOD, GeneralSettings.MasterOptions))
                return;

            try
            {
                postCustomDrives(listModel).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {

                log.Entry(39382, EventLogEntryType.Error, false, " " + ex.Message);
            }
        }

        /// <summary>
        /// Reads a cache file from approot, named after the file name of path. It is skipped when
        /// DoNotCacheInOD or PreCacheClearDown is set. The cache is accepted only when its username
        /// matches the current user, ignoring case, and its version equals
        /// AssemblyAccessor.AssemblyVersion; otherwise, and on any non-200 status, the result is
        /// null.
        /// </summary>
        private static async Task<CacheResponse> getMyCache(string path)
        {
            if (FlagsHelper.IsSet(MasterSettings.DoNotCacheInOD, GeneralSettings.MasterOptions) ||
                GeneralSettings.PreCacheClearDown)
                return null;


            //https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/files_get_content?view=odsp-graph-online
            string customConfigFilename = Path.GetFileName(path).ToString();
            string configEndpoint = $"{"/v1.0/me/drive/special/approot:/"}{customConfigFilename}{":/content"}";

            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);

            // Make request
            HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint,
                configEndpoint, HttpMethod.Get, false, authHeader);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                bool rebuildCache = false;
                SPSitesResponse cacheResponse = JSONSerializer<SPSitesResponse>.Deserialize(response.Contents);

                if (cacheResponse is null || cacheResponse.lastupdated == null)
                    // no cache info available
                    return null;

                // 26 hours is the age assumed when the subtraction below throws.
                TimeSpan diff = new TimeSpan(26, 0, 0);

                try
                {
                    // Example: lastupdated 90 minutes ago with CacheRebuildLimitInMin at 60 gives
                    // TotalMinutes 90 > 60, so the cache is returned flagged for a rebuild rather
                    // than discarded.
                    diff = DateTime.UtcNow - cacheResponse.lastupdated;
                }
                catch (Exception)
                {

                }

                if (!string.IsNullOrEmpty(cacheResponse?.username) &&
                    cacheResponse.username.Equals(UserDetails.Username, StringComparison.InvariantCultureIgnoreCase) && 
                     cacheResponse?.version == AssemblyAccessor.AssemblyVersion)
                {
                    rebuildCache = false;
                    if (diff.TotalMinutes > GeneralSettings.CacheRebuildLimitInMin)
                    {
                        log.Entry(33333, EventLogEntryType.Warning, true,
                            $"{diff.TotalMinutes} ({cacheResponse?.lastupdated}) minutes have passed so rebuilding the cache after initial mapping for {path}");
                        rebuildCache = true;
                    }

                    // A stale cache is still handed back; only the RebuildRequired flag differs.
                    return new CacheResponse(cacheResponse.value.ToList(), rebuildCache);
                }
            }

            // failed to cache
            return null;
        }

        /// <summary>
        /// PUTs the serialized sites response to the approot file named after path, without passing
        /// a content type. A 200 or 201 counts as success; any other status or an exception is
        /// logged and returns false.
        /// </summary>
        private static async Task<bool> postMyCache(SPSitesResponse listModel, string path)
        {
            //https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/files_update?view=odsp-graph-online
            string configFilename = Path.GetFileName(path).ToString();
            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);

            if (GeneralSettings.IncludeAuthInfoInLogs)
                log.Entry(39663, EventLogEntryType.Information, true, UserDetails.AzureAccessToken ?? "");
            else
                log.Entry(39663, EventLogEntryType.Information, true, " - *****");

            string configEndpoint = $"{"/v1.0/me/drive/special/approot:/"}{configFilename}{":/content"}";

            JavaScriptSerializer serializer = new();
            serializer.MaxJsonLength = Int32.MaxValue;
            string content = serializer.Serialize(listModel);

            // Make request
            try
            {
                HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint,
                    configEndpoint, HttpMethod.Put, false, authHeader, null, content);

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {

                    log.Entry(39482, EventLogEntryType.Information, true, null);
                    return true;
                }

                log.Entry(39483, EventLogEntryType.Warning, false,
                    $"{response.StatusCode}");
                return false;
            }
            catch (Exception ex)
            {
                log.Entry(39484, EventLogEntryType.Error, false, " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// DELETEs the approot item itself, with no ":/content" suffix. A 200, 201 or 204 returns
        /// true, a 404 also ends in true, and any other status or an exception returns false.
        /// </summary>
        private static async Task<bool> deleteMyCache(string path)
        {
            //https://learn.microsoft.com/en-us/graph/api/driveitem-delete?view=graph-rest-1.0&tabs=http
            string configFilename = Path.GetFileName(path).ToString();
            AuthenticationHeaderValue authHeader = new("Bearer", UserDetails.AzureAccessToken);

            if (GeneralSettings.IncludeAuthInfoInLogs)
                log.Entry(39664, EventLogEntryType.Information, true, UserDetails.AzureAccessToken ?? "");
            else
                log.Entry(39664, EventLogEntryType.Information, true, " - *****");

            string configEndpoint = $"{"/v1.0/me/drive/special/approot:/"}{configFilename}";

            try
            {
                HttpClientResponse response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint,
                configEndpoint, HttpMethod.Delete, false, authHeader);

                if (response.StatusCode == HttpStatusCode.OK
                    || response.StatusCode == HttpStatusCode.Created
                    || response.StatusCode == HttpStatusCode.NoContent)
                {
                    log.Entry(39665, EventLogEntryType.Information, true, null);
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    //just return for 404, no biggie there
                }
                else
                {
                    log.Entry(39666, EventLogEntryType.Warning, false,
                   $" {response.StatusCode}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Entry(39667, EventLogEntryType.Error, false, " " + ex.Message);
                return false;
            }

            // Only the 404 branch reaches this line.
            return true;
        }
        /// <summary>
        /// Loads the OneDrive cache through getMyCache, gives each doclib and team channel a new
        /// CDMRelayId, and copies each site into a new SPSite. It passes the cache's
        /// RebuildRequired flag on, and returns null under DoNotCacheInOD, when nothing usable was
        /// found, or after an exception.
        /// </summary>
        internal static CacheResponse MyCacheDiscovery(string path)
        {
            if (FlagsHelper.IsSet(MasterSettings.DoNotCacheInOD, GeneralSettings.MasterOptions))
                return null;

            List<SPSite> sites = new List<SPSite>();

            try
            {
                CacheResponse cacheResponse = getMyCache(path).GetAwaiter().GetResult();

                if (cacheResponse != null)
                {
                    foreach (SPSite site in cacheResponse.Cache)
                    {

                        if (site.doclibs != null)
                        {
                            foreach (SPDocLib doclib in site.doclibs)
                            {
                                // The doclib lists are shared by the cached site and its copy, so
                                // these new IDs appear in both.
                                doclib.CDMRelayId = Guid.NewGuid().ToString();
                            }
                        }

                        if (site.MSTeamInfo != null && site.MSTeamInfo.channels != null)
                        {
                            foreach (SPDocLib chan in site.MSTeamInfo.channels)
                            {
                                chan.CDMRelayId = Guid.NewGuid().ToString();
                            }
                        }

                        // Only the members listed here are copied; any other SPSite member keeps
                        // its default value.
                        sites.Add(new SPSite()
                        {
                            originalPathLookup = site.originalPathLookup,
                            description = site.description,
                            displayName = site.displayName,
                            doclibs = site.doclibs,
                            lanlalorFriendlyName = site.lanlalorFriendlyName,
                            id = site.id,
                            isRoot = site.isRoot,
                            name = site.name,
                            successfullyMapped = site.successfullyMapped,
                            webUrl = site.webUrl,
                            IsTeam = site.IsTeam,
                            MSTeamInfo = site.MSTeamInfo,
                            TypeOrigin = site.TypeOrigin,
                            webId = site.webId,
                            EvaluatedDocLib = site.EvaluatedDocLib,
                            MSGroupInfo = site.MSGroupInfo,
                            webTemplate = site.webTemplate
                        });
                    }

                    return new CacheResponse(sites, cacheResponse.RebuildRequired);
                }

                // Logged whenever getMyCache returns null, including when it was skipped or the
                // username or version did not match.
                log.Entry(39485, EventLogEntryType.Warning, true, null);
            }
            catch (Exception ex)
            {
                log.Entry(39486, EventLogEntryType.Error, false, " " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Uploads the sites cache unless DoNotCacheInOD is set. The result of postMyCache is
        /// ignored, and only exceptions are logged.
        /// </summary>
        internal static async Task SaveMyCacheOD(SPSitesResponse listModel, string path)
        {
            if (FlagsHelper.IsSet(MasterSettings.DoNotCacheInOD, GeneralSettings.MasterOptions))
            {
                return;
            }

            try
            {
                await postMyCache(listModel, path);
            }
            catch (Exception ex)
            {

                log.Entry(39487, EventLogEntryType.Error, false, " " + ex.Message);
            }
        }
        /// <summary>
        /// Removes the local cache file first and then the approot copy. File.Delete does not throw
        /// when the file is absent, but other errors from it are not caught here and escape before
        /// the remote delete runs.
        /// </summary>
        internal static async Task DeleteMyCacheOD(string path)
        {
            File.Delete(path);

            try
            {
                // Unlike the other cloud helpers, the delete is not skipped under DoNotCacheInOD.
                await deleteMyCache(path);
            }
            catch (Exception ex)
            {
                log.Entry(39668, EventLogEntryType.Error, false, " " + ex.Message);
            }
 
        }
    }
}
