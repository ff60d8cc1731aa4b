/*
 * Finds the Microsoft Teams the signed-in user has joined and, for each team, the document-library
 * drives behind its channels, using Microsoft Graph. GetMyMSTeams lists joined teams from Graph
 * and starts one channel lookup per team, with a soft limit on how many run at once.
 * MSTeamConvergeDiscovery instead takes joined team sites from SharePointHandler.GetAllSPSites,
 * fills in missing channels one team at a time and writes the result to the local and OneDrive
 * caches. Both paths go through GetChannelDrives, then the private GetTeamChannels(MSTeam), then
 * GetDocLib for each channel, and GetSpIds for private or unknownFutureValue channels. Every
 * request reads the shared UserDetails.AzureAccessToken, and most failures are logged and turned
 * into null.
 */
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
    internal class TeamSiteHandler
    {
        /// <summary>
        /// One logger shared by every static method here; each Entry call passes a numeric event
        /// id, a severity, a flag and optional text appended to the message.
        /// </summary>
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);

        #region MyTeams

        /// <summary>
        /// Returns teams with their channel libraries filled in, or null when the joined-teams call
        /// is not OK or nothing was collected. It returns an empty list only when the body does not
        /// deserialize.
        /// </summary>
        public static async Task<List<MSTeam>> GetMyMSTeams(int top = 999)
        {
            string usersGraphPath = $"/v1.0/me/JoinedTeams";
            List<MSTeam> _msteams = new List<MSTeam>();

            log.Entry(39383, EventLogEntryType.Information, true, null);
            log.Entry(39331, EventLogEntryType.Information, true, usersGraphPath ?? "");
            // When IncludeAuthInfoInLogs is set, the raw bearer token is written to the log;
            // otherwise a masked placeholder is logged.
            if (GeneralSettings.IncludeAuthInfoInLogs) log.Entry(39361, EventLogEntryType.Information, true, " " + UserDetails.AzureAccessToken);
            else log.Entry(39361, EventLogEntryType.Information, true, " *****");

            var authHeader = new AuthenticationHeaderValue("Bearer", UserDetails.AzureAccessToken);
            var responseJoinedTeams = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint, usersGraphPath, HttpMethod.Get, false, authHeader, null, null, null, null, false, false);

            if (responseJoinedTeams.StatusCode == HttpStatusCode.OK)
            {
                var responseBody = responseJoinedTeams.Contents;
                JoinedTeamsResponse teamArray = JSONSerializer<JoinedTeamsResponse>.Deserialize(responseBody);
                // This path gives an empty list rather than null, so callers see a different
                // result than on an HTTP failure.
                if (teamArray == null) return _msteams;

                var tasks = new List<Task<MSTeam>>();
                foreach (var team in teamArray.value)
                {
                    try
                    {
                        // skip the team when both MS Teams and Sharepoint sites are excluded
                        if (FlagsHelper.IsSet(ListConvergeSettings.ListConvergeExludeMSTeams, GeneralSettings.ListConvergeOptions) &&
                            FlagsHelper.IsSet(ListConvergeSettings.ListConvergeExludeSharepointSites, GeneralSettings.ListConvergeOptions))
                        {
                            // The condition depends only on settings, not on the team. With both
                            // exclusions set, every team is skipped, no task starts, and the
                            // method ends by returning null through the zero-count check.
                            continue;
                        }

                        int breakOut = 0;
                        // Tasks that are faulted or canceled also count as not finished. The loop
                        // stops once the count equals ConcurrentHttpRequests, so adding the next
                        // task can leave one more than that limit outstanding.
                        while (tasks.Count(x => x.Status != TaskStatus.RanToCompletion) > GeneralSettings.ConcurrentHttpRequests)
                        {
                            breakOut++;
                            await Task.Delay(GeneralSettings.ConcurrentHttpRequestDelayInMs);

                            // After 100 delays (for example, about 5 seconds with a 50 ms delay)
                            // the wait gives up and starts the next task anyway, so the limit is
                            // not a hard cap.
                            if (breakOut == 100)
                            {
                                log.Entry(33333, EventLogEntryType.Warning, false, $"Forceful breakout of thread loop on getting teams channel, {tasks.Count(x => x.Status != TaskStatus.RanToCompletion)} theads running");
                                break;
                            }
                        }

                        // The task is started without awaiting it. The surrounding catch only sees
                        // exceptions raised while starting it, and failures inside the lookup are
                        // absorbed by GetChannelDrives.
                        tasks.Add(GetTeamChannels(authHeader, team.id, team.isArchived, team.displayName));
                    }
                    catch (Exception e)
                    {
                        log.Entry(39705, EventLogEntryType.Warning, true, $" {team.displayName} / {e.Message}");
                    }
                }

                // Awaiting each task after WhenAll just reads results that are already finished,
                // and it keeps the teams in the order Graph returned them.
                await Task.WhenAll(tasks);
                foreach (var task in tasks)
                {
                    _msteams.Add(await task);
                }
            }
            else
            {
                // A 403 only adds a warning; it and every other non-OK status return null.
                if (responseJoinedTeams.StatusCode == HttpStatusCode.Forbidden)
                {
                    log.Entry(39507, EventLogEntryType.Warning, false, null);
                    return null;

                }
                else
                {
                    return null;
                }
            }

            // A team whose channel lookup failed still counts here, with null channels.
            if (_msteams.Count == 0)
                return null;

            return _msteams;
        }

        /// <summary>
        /// Wraps the Graph team fields into a new MSTeam and fills its channels through
        /// GetChannelDrives.
        /// </summary>
        private static async Task<MSTeam> GetTeamChannels(AuthenticationHeaderValue authHeader, string teamId, bool isArchived, string displayName)
        {
            MSTeam _msteam = new MSTeam()
            {
                groupId = teamId,
                isArchived = isArchived,
                displayName = displayName
            };

            _msteam.channels = await GetChannelDrives(_msteam);

            return _msteam;
        }

        /// <summary>
        /// Public entry point used by both discovery paths. It turns any exception into null, so
        /// null means either a failed request or a thrown error.
        /// </summary>
        public static async Task<List<SPDocLib>> GetChannelDrives(MSTeam team)
        {
            log.Entry(39604, EventLogEntryType.Information, true, $" {team.displayName}");
            try
            {
                return await GetTeamChannels(team);
            }
            catch (Exception e)
            {
                log.Entry(39603, EventLogEntryType.Error, false, $" {team.displayName}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Lists the team's channels and resolves each channel's library one after another. It
        /// returns the list, which may be empty if every channel failed, when at least one channel
        /// exists, and null when there are no channels or the request fails.
        /// </summary>
        private static async Task<List<SPDocLib>> GetTeamChannels(MSTeam team)
        {
            Uri usersGraphHost = AzureEndpoints.GraphEndpoint;
            List<SPDocLib> doclibs = new List<SPDocLib>();

            log.Entry(39383, EventLogEntryType.Information, true, null);
            var allChannelsPath = $"/v1.0/teams/{team.groupId}/channels";
            log.Entry(39331, EventLogEntryType.Information, true, allChannelsPath ?? "");
            if (GeneralSettings.IncludeAuthInfoInLogs) log.Entry(39361, EventLogEntryType.Information, true, " " + UserDetails.AzureAccessToken);
            else log.Entry(39361, EventLogEntryType.Information, true, " *****");

            var authHeader = new AuthenticationHeaderValue("Bearer", UserDetails.AzureAccessToken);
            // This request builds its own header from the current token rather than using one
            // passed in by the caller.
            var response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint, allChannelsPath, HttpMethod.Get, false, authHeader, null, null, null, null, false, false);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseBody = response.Contents;
                MSTeamChannelsResponse teamChannels = JSONSerializer<MSTeamChannelsResponse>.Deserialize(responseBody);

                if (teamChannels?.value != null && teamChannels.value.Count() > 0)
                {
                    int cnt = 0;
                    foreach (var channel in teamChannels.value)
                    {
                        cnt++;
                        // There is no pause before the first channel; with three channels there
                        // are two pauses of 125 ms, 250 ms in all.
                        if (cnt > 1) await Task.Delay(125);

                        // A failure on one channel is logged and skipped, so the team keeps the
                        // libraries of its other channels.
                        try
                        {
                            var doclib = await GetDocLib(team, doclibs, authHeader, channel);

                            if (doclib != null)
                            {
                                doclibs.Add(doclib);
                            }                         
                        }
                        catch (Exception)
                        {
                            log.Entry(39600, EventLogEntryType.Warning, true, $" {channel.displayName} ({channel.id}) for {team.displayName}");
                        }
                    }
                    // Logged count is the number of libraries actually kept, which can be lower
                    // than the channel count.
                    log.Entry(39601, EventLogEntryType.Information, true, $" {team.displayName} ({doclibs.Count})");
                    return doclibs;
                }
                else
                {
                    // team has no channel (weird but ok)
                    log.Entry(39602, EventLogEntryType.Information, true, $" {team.displayName}");
                }
            }
            else
            {
                var responseBody = response.Contents;
                log.Entry(33333, EventLogEntryType.Error, false, $"Could not get channels for {team.displayName} status code: {response.StatusCode} / {responseBody}");
            }

            return null;
        }

        /// <summary>
        /// Reads the channel's filesFolder drive item and maps its parent drive id and type, web
        /// URL and channel name into an SPDocLib. It returns null when the status is not OK, the
        /// body does not parse, or GetSpIds rejects the channel.
        /// </summary>
        private static async Task<SPDocLib> GetDocLib(MSTeam team, List<SPDocLib> doclibs, AuthenticationHeaderValue authHeader, MSTeamChannel channel)
        {
            bool shouldAdd = true;
            var filesFolderPath = $"/v1.0/teams/{team.groupId}/channels/{channel.id}/filesFolder";
            log.Entry(39387, EventLogEntryType.Information, true, filesFolderPath);

            var response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint, filesFolderPath, HttpMethod.Get, false, authHeader, null, null, null, null, false, false);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var responseBody = response.Contents;
                MSTeamChannelFilesFolder filesFolder = JSONSerializer<MSTeamChannelFilesFolder>.Deserialize(responseBody);
                if (filesFolder != null)
                {
                    // If parentReference is missing, this throws, and the caller's catch logs the
                    // channel and skips it.
                    SPDocLib _doclib = new SPDocLib()
                    {
                        id = filesFolder.parentReference.driveId,
                        driveType = filesFolder.parentReference.driveType,
                        name = channel.displayName,
                        webUrl = filesFolder.webUrl,
                        CDMRelayId = Guid.NewGuid().ToString()
                    };

                    // get sharepoint id info - siteId and webId - for private or unknownFutureValue channels
                    if ((channel.membershipType?.Equals("private", StringComparison.InvariantCultureIgnoreCase) == true && !string.IsNullOrEmpty(filesFolder?.parentReference?.driveId)) ||
                        (channel.membershipType?.Equals("unknownFutureValue", StringComparison.InvariantCultureIgnoreCase) == true && !string.IsNullOrEmpty(filesFolder?.parentReference?.driveId)))
                    {
                        // Standard channels skip this branch and keep shouldAdd at true, so they
                        // are always returned once the files folder is read.
                        log.Entry(39706, EventLogEntryType.Information, true, $" {channel.displayName}");
                        shouldAdd = await GetSpIds(team, authHeader, channel, filesFolder.parentReference.driveId, _doclib);
                    }

                    if (shouldAdd)
                    {
                        log.Entry(39598, EventLogEntryType.Information, true, $" {_doclib.name} ({_doclib.id}) for {team.displayName}");
                        return _doclib;
                    }

                    // Reached only when GetSpIds returned false: the library is logged and
                    // dropped.
                    log.Entry(39763, EventLogEntryType.Information, true, $" {_doclib.name} ({_doclib.id}) for {team.displayName}");
                }
                else
                    log.Entry(39599, EventLogEntryType.Information, true, $" {channel.displayName} ({channel.id}) for {team.displayName}");
            }
            else
            {
                var responseBody = response.Contents;
                log.Entry(33333, EventLogEntryType.Error, false, $"Could not get drive info for channel {channel.displayName} for team {team.displayName} status code: {response.StatusCode} / {responseBody}");
            }

            return null;
        }

        /// <summary>
        /// Fetches the drive's sharepointIds and stores them on the library as one comma-joined
        /// string. A host h, site id s and web id w give "h,s,w". The return value decides whether
        /// GetDocLib keeps the library.
        /// </summary>
        private static async Task<bool> GetSpIds(MSTeam team, AuthenticationHeaderValue authHeader, MSTeamChannel channel, string driveId, SPDocLib doclib)
        {
            var spIdsPath = $"/v1.0/drives/{driveId}?$select=sharepointids";
            log.Entry(39387, EventLogEntryType.Information, true, spIdsPath);

            var response = await HttpUtility.SendHttpRequestRetry(AzureEndpoints.GraphEndpoint, spIdsPath, HttpMethod.Get, false, authHeader, null, null, null, null, false, false);
            var statusCode = response.StatusCode;

            if (statusCode == HttpStatusCode.OK)
            {
                var responseBody = response.Contents;
                MSSPSiteIDResponse spIds = JSONSerializer<MSSPSiteIDResponse>.Deserialize(responseBody);
                if (spIds != null)
                {
                    // Throws if sharePointIds or siteUrl is absent; GetTeamChannels then logs the
                    // channel and skips it.
                    doclib.nonStandardChannelSPSiteId = $"{spIds.sharePointIds.siteUrl.Host},{spIds.sharePointIds.siteId},{spIds.sharePointIds.webId}";

                    // Given the caller's filter, any channel that is not private here is
                    // unknownFutureValue, and it is marked shared.
                    if (channel.membershipType?.Equals("private", StringComparison.InvariantCultureIgnoreCase) == true) doclib.isPrivate = true;
                    else doclib.isShared = true;
                }
                // True on any OK response, even if the body did not parse; the library is then
                // kept without ids or private/shared flags.
                return true;
            }
            else if (statusCode == HttpStatusCode.Forbidden)
            {
                log.Entry(33333, EventLogEntryType.Warning, true, $"Channel {channel.displayName} for team {team.displayName} is forbidden");
                // A 403 drops the library instead of adding it without SharePoint ids.
                return false;
            }
            else
            {
                var responseBody = response.Contents;
                log.Entry(33333, EventLogEntryType.Warning, true, $"Could not get private channel {channel.displayName} for team {team.displayName} is failed {response.StatusCode} / {responseBody}");
                // Any other status also drops the library, after logging the status and body.
                return false;
            }
        }

        #endregion

        #region MyTeams Discovery Mode

        /// <summary>
        /// Runs synchronously by blocking on async calls. It needs the access token plus both
        /// SharePoint cookies of the drive authentication stored under lanlalorId, and returns null
        /// if any is missing.
        /// </summary>
        internal static MSTeamConvergeDiscoveryResponse MSTeamConvergeDiscovery(CacheRetrieval cacheMode, Guid lanlalorId)
        {
            AuthenticationResult authResults = null;
            // If no entry exists, authResults stays null, and the null-conditional checks below
            // treat that as missing cookies.
            UserDetails.DriveAuthentications.TryGetValue(lanlalorId, out authResults);

            if (UserDetails.AzureAccessToken == null ||
                    string.IsNullOrEmpty(authResults?.Cookies?.SharepointFedAuth) ||
                    string.IsNullOrEmpty(authResults?.Cookies?.SharepointRtFa))
            {
                log.Entry(39325, EventLogEntryType.Information, true, null);
                return null;
            }

            log.Entry(39394, EventLogEntryType.Information, true, null);

            MSTeamConvergeDiscoveryResponse resp = new MSTeamConvergeDiscoveryResponse();
            List<SPSite> ret = null;

            // Every mode except RebuildCache first looks only in the in-memory cache.
            if (cacheMode != CacheRetrieval.RebuildCache)
            {
                // Blocks the calling thread until the cache read finishes.
                CacheResponse cache = Task.Run(() => MappingHandler.getMyCache(GeneralSettings.myMSTeamsConfigPath, onlyInRamCache: true)).ConfigureAwait(false).GetAwaiter().GetResult();
                ret = cache?.Cache;

                if (ret != null && ret.Count() > 0)
                {
                    resp.ResponseType = DiscoveryResponseType.CacheHit;
                    resp.Teams = ret;
                    // A cache hit passes on the cache's own RebuildRequired flag so the caller can
                    // decide to rebuild later.
                    resp.RebuildRequired = cache.RebuildRequired;
                    return resp;
                }
                else if (cacheMode == CacheRetrieval.UseCacheDoNotRebuild)
                {
                    // we have to bail - no cache has been built yet however calling context is to get cache and not rebuild while builds are occurring...
                    resp.ResponseType = DiscoveryResponseType.CacheBuildInProgress;
                    // Teams stays unset in this response.
                    return resp;
                }
                // for any other modes - we will move on to discovery anyway...
            }

            // With CacheOnly and an empty cache, discovery is skipped, and the method falls
            // through to report Rebuilt with Teams holding whatever the cache gave (null or an
            // empty list).
            if (cacheMode != CacheRetrieval.CacheOnly)
            {
                // The previous status message is saved here and restored both on the early null
                // return and after the loop.
                string msg = Messages.CurrentMsg;
                Messages.CurrentMsg = Language.Resource.MessagesCurrentMsg7;
                List<SPSite> allTeams = null;

                // get a full list of all sharepoint sites
                var allSites = SharePointHandler.GetAllSPSites(authResults.AuthUrl, cacheMode).GetAwaiter().GetResult();
                if (allSites == null)
                {
                    Messages.CurrentMsg = msg;
                    return null;
                }

                // check for myteams sites - joined teams only
                allTeams = allSites.Where(x => x.IsTeam &&
                                                     (x.MSTeamInfo?.isJoined ?? false) &&
                                                     (string.IsNullOrEmpty(x.webTemplate) || x.webTemplate != "TEAMCHANNEL")
                                                ).ToList();

                if (allTeams.Count() > 0)
                {
                    log.Entry(39550, EventLogEntryType.Information, true, $" {allTeams.Count}");

                    foreach (SPSite site in allTeams)
                    {
                        // ret is created only once a matching team exists, so with no joined teams
                        // it stays null and no cache is saved. If the cache read left an empty
                        // list in ret, that list is reused and saved even when nothing is added.
                        if (ret == null) ret = new List<SPSite>();
                        try
                        {
                            // MSTeamInfo is non-null here because the filter required isJoined.
                            // Archived teams are skipped only when MS Teams are not excluded; with
                            // that exclusion set, archived teams are kept.
                            if (!FlagsHelper.IsSet(ListConvergeSettings.ListConvergeExludeMSTeams, GeneralSettings.ListConvergeOptions) &&
                                site.MSTeamInfo.isArchived)
                            {
                                log.Entry(39707, EventLogEntryType.Warning, true, $" {site.displayName}");
                                continue;
                            }

                            // Channels are fetched only when missing. A null result from
                            // GetChannelDrives leaves channels null, but the site is still added.
                            if (site.MSTeamInfo?.channels == null) site.MSTeamInfo.channels = GetChannelDrives(site.MSTeamInfo).ConfigureAwait(false).GetAwaiter().GetResult();

                            ret.Add(site);
                        }
                        catch (Exception)
                        {
                            // skip team if queries err
                        }
                    }
                }

                // exit
                Messages.CurrentMsg = msg;
                if (ret == null) return null;

                // save new caches
                TimerControls.MSTeamLastRebuild = DateTime.UtcNow;
                // The local save runs first; its result is what gets uploaded to OneDrive,
                // blocking until that finishes.
                var cacheResp = MappingHandler.SaveMyCacheLocal(ret, GeneralSettings.myMSTeamsConfigPath);
                Task.Run(() => OneDriveHandler.SaveMyCacheOD(cacheResp, GeneralSettings.myMSTeamsConfigPath)).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            // response
            resp.ResponseType = DiscoveryResponseType.Rebuilt;
            resp.Teams = ret;
            return resp;
        }
        #endregion
    }
}
