using LANLALOR.CDM.Models;
using FENDAVIO.Helper.MSAL.Custom;
using FENDAVIO.Helper.MSAL.WebView.Custom;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using AuthenticationResult = LANLALOR.CDM.Models.AuthenticationResult;

namespace FENDAVIO.Helper.MSAL
{
    public static class MsalAuthManager
    {
        public const int MaxRetryCount = 2; //2-3 attempts are typical
        public static readonly bool UseWebView2 = GeneralSettings.UseWebView2; //Switches between WebView2 and WinForms.WebBrowser

        //For org aad authentication, the tenant must be specified. For client access, the user will be authenticated against the tenant of the org.
        const string tenant = "organizations";

        private static readonly string loginHint;  // used if not using WAM, to provide the default AAD username
        private static readonly IPublicClientApplication clientApp; // The MSAL Public client app, for desktop/mobile applications
        private static readonly string[] scopes = GeneralSettings.AzureApp.scope.Split(' '); // The MSAL Scopes/ permissions we would like to acquire on the desktop instance of the app

        private static readonly Logger.EventLogger logger = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);

        static SemaphoreSlim semaphore = new SemaphoreSlim(1);

        static MsalAuthManager()
        {
            clientApp = PublicClientApplicationBuilder.Create(GeneralSettings.AzureApp.AzureAppId)
                .WithAuthority(GeneralSettings.AzureApp.AzureCloudInstance, tenant, true)
                .WithRedirectUri(GeneralSettings.AzureApp.AzureReturnUrl)
                .Build();

            string cacheFilePath = Path.Combine(GeneralSettings.fileDataBase, "cacheMSAL.bin");
            string unifiedCacheFilePath = Path.Combine(GeneralSettings.fileDataBase, "unifiedCache.bin");
            MsalTokenCacheHelper.EnableSerialization(clientApp.UserTokenCache, unifiedCacheFilePath, cacheFilePath); // in case of unencrypted cache
            loginHint = string.IsNullOrEmpty(UserDetails.Username) || UserDetails.Username.Equals("null", StringComparison.InvariantCultureIgnoreCase) ? string.Empty : UserDetails.Username;
        }

        public static async Task RefreshAuthentication()
        {
            try
            {
                await semaphore.WaitAsync();
                var authResults = await Authenticate(MappingDataList.AllMappings.Where(d => d.driveStatus != DriveStatus.Undefined).ToList());
                if (authResults.Count(x => x.Value.IsSuccessful) == 0)
                    throw new Exception(Language.Resource.exception_unabletoauth);

                UserDetails.IsAuthenticated = authResults.Any(x => x.Value.IsSuccessful);
                UserDetails.AzureAccessToken = authResults.FirstOrDefault(x => x.Value.IsSuccessful).Value?.AccessToken;
                UserDetails.DriveAuthentications = authResults;
            }
            catch (Exception ex)
            {
                UserDetails.IsAuthenticated = false;
                UserDetails.AzureAccessToken = null;
                UserDetails.DriveAuthentications.Clear();
                try
                {
                    Directory.Delete(GeneralSettings.fileDataBase, true);
                    File.Delete(GeneralSettings.fileDataBase + ".dat");
                }
                catch (Exception ex2)
                {
                    logger.Entry(33333, System.Diagnostics.EventLogEntryType.Warning, true, $"Unable to delete the login info from app data with exception " + ex2.Message);
                }
                logger.Entry(39583, System.Diagnostics.EventLogEntryType.Error, false, $" " + ex.Message);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public static async Task<Dictionary<Guid, AuthenticationResult>> Authenticate(List<MappingDataGeneric> drives)
        {
            return await AcquireUserToken(drives);
        }

        /// <summary>
        /// Checks each drive's Graph and SharePoint access, signs in only when a check fails, then
        /// recurses on the drives still failing with retry + 1 until MaxRetryCount. Results are
        /// keyed by drive lanlalorId, and earlier results are kept only for drives in the list whose
        /// AuthUrl is set.
        /// </summary>
        private static async Task<Dictionary<Guid, AuthenticationResult>> AcquireUserToken(List<MappingDataGeneric> drives, int retry = 0)
        {
            Dictionary<Guid, AuthenticationResult> results = UserDetails.DriveAuthentications.Where(x => x.Value.AuthUrl != null && drives.Any(y => y.lanlalorId == x.Key)).ToDictionary(x => x.Key, x => x.Value);
            // With no drives, a single Guid.Empty entry stands in so that the sign-in below still
            // runs and the later loops over results still have something to set.
            if (!drives.Any())
                results = new Dictionary<Guid, AuthenticationResult>() { { Guid.Empty, new AuthenticationResult() } }; //to force check to the base graph URL
            bool graphOnly = true;
            List<string> authRequiredSPUrls = new List<string>();
            List<string> authRequiredGraphUrls = new List<string>();
            List<string> noCheckList = new List<string>();
            if (drives.Count > 0)
            {
                foreach (var drive in drives)
                {
                    try
                    {
                        if (!results.ContainsKey(drive.lanlalorId))
                        {
                            // A drive whose check URL already has a successful result shares that
                            // same result object, so a later change to one changes every drive
                            // that shares it.
                            AuthenticationResult existingAuthResult = results.FirstOrDefault(x => x.Value.AuthUrl == drive.AuthCheckUrl && x.Value.IsSuccessful).Value;
                            results.Add(drive.lanlalorId, existingAuthResult ?? new AuthenticationResult() { RetryCount = retry, AuthUrl = drive.AuthCheckUrl });
                        }
                        else
                        {
                            results[drive.lanlalorId].AuthUrl = drive.AuthCheckUrl;
                            results[drive.lanlalorId].RetryCount = retry;
                        }
                        Uri authUrl = new Uri(drive.AuthCheckUrl.Scheme + "://" + drive.AuthCheckUrl.Host);
                        if (noCheckList.Contains(authUrl.ToString()))
                        {
                            logger.Entry(39638, System.Diagnostics.EventLogEntryType.Information, true, $" " + $"{drive.AuthCheckUrl.Scheme}://{drive.AuthCheckUrl.Host}");
                            results[drive.lanlalorId].Cookies = CookieHandler.ReadCookiesFromDisk(authUrl);
                            continue;
                        }
                        else logger.Entry(39569, System.Diagnostics.EventLogEntryType.Information, true, string.Format(" {0}", drive.AuthCheckUrl));
                        // Disk cookies are read only when FedAuth or rtFa is missing, so cookies
                        // already held in memory are not overwritten by older ones.
                        if (string.IsNullOrEmpty(results[drive.lanlalorId].Cookies?.SharepointFedAuth) || 
                            string.IsNullOrEmpty(results[drive.lanlalorId].Cookies?.SharepointRtFa))
                            results[drive.lanlalorId].Cookies = CookieHandler.ReadCookiesFromDisk(results[drive.lanlalorId].AuthUrl);
                        bool requireGraph = !checkMSGraph(results[drive.lanlalorId]);
                        bool requireSPO = !checkSPO(results[drive.lanlalorId]);
                        // The host is marked as checked only after both checks have run. If a
                        // check throws, the host is never added, so the next drive on the same
                        // host is checked again.
                        noCheckList.Add(authUrl.ToString());
                        if (requireSPO)
                        {
                            if (!authRequiredSPUrls.Contains(authUrl.ToString())) authRequiredSPUrls.Add(authUrl.ToString());
                        }
                        // if SPO is now authenticated, no further checks are required
                        else
                        {
                            // Removing the host here means one good drive on a host clears an
                            // earlier failure for that host, so the host counts as failing only if
                            // its last checked drive failed.
                            if (authRequiredSPUrls.Contains(authUrl.ToString())) authRequiredSPUrls.Remove(authUrl.ToString());
                        }
                        if (requireGraph)
                        {
                            if (!authRequiredGraphUrls.Contains(authUrl.ToString())) authRequiredGraphUrls.Add(authUrl.ToString());
                        }
                        // if both are successfully authenticated, no further checks are required
                        if (!requireGraph && !requireSPO)
                        {
                            results[drive.lanlalorId].IsSuccessful = true;
                            logger.Entry(39570, System.Diagnostics.EventLogEntryType.Information, true, string.Format(" {0}", drive.AuthCheckUrl));
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Entry(39639, System.Diagnostics.EventLogEntryType.Information, true, $" " + ex.Message);
                    }
                }
            }
            else
            {
                // The "NULL" entry is never added to allUrlsToAuth, because that list is filled
                // only when SharePoint URLs need sign-in. With no drives, the flow is always
                // graph-only.
                authRequiredGraphUrls.Add("NULL");
                graphOnly = true;
                logger.Entry(39640, System.Diagnostics.EventLogEntryType.Information, true, $"");
            }
            List<string> allUrlsToAuth = new List<string>();
            // graphOnly stays true unless some host failed SharePoint. In that case the Graph and
            // SharePoint hosts are merged without duplicates and handed to the web UI. With
            // graphOnly true the list stays empty, and the return below skips the sign-in when no
            // host failed Graph either.
            if (authRequiredSPUrls.Count > 0)
            {
                graphOnly = false;
                allUrlsToAuth = authRequiredGraphUrls.Union(authRequiredSPUrls).ToList();
            }
            //if we don't need to authenticate with delegate permissions, then we can stop any further checks here
            if (allUrlsToAuth.Count == 0 && authRequiredGraphUrls.Count == 0)
            {
                logger.Entry(39641, System.Diagnostics.EventLogEntryType.Information, true);
                return results; // If all authentication checks are successful, we are done.
            }
            logger.Entry(39642, System.Diagnostics.EventLogEntryType.Information, true, string.Format(" {0}", !graphOnly));
            // Launch the authentication MSAL Auth flow if required
            IWebUiFactory customUiFactory = UseWebView2 ? new FENDAVIO.Helper.MSAL.WebView.Custom.WebUiFactory(allUrlsToAuth, loginHint) : new FENDAVIO.Helper.MSAL.Custom.WebUiFactory(allUrlsToAuth, loginHint);
            Microsoft.Identity.Client.AuthenticationResult authResult = await Authenticate(customUiFactory, graphOnly); // Authenticate to MSAL with a custom web ui
            if (authResult?.Account != null)
            {
                Dictionary<string, SharepointCookieContainer> allCookies = customUiFactory.GetSharepointCookies();
                logger.Entry(39584, System.Diagnostics.EventLogEntryType.Warning, true, $" {allCookies.Count}");
                foreach (KeyValuePair<string, SharepointCookieContainer> cookieContainer in allCookies)
                {
                    //Identify all cookies that match this cookie container
                    string spurl = cookieContainer.Key;
                    CookieHandler.WriteCookiesToDisk(cookieContainer.Value, new Uri(spurl));
                    // Cookie keys are matched by prefix against the full check URL. A drive is
                    // marked successful only when its cookies pass, and once one drive on a key
                    // passes, the rest are not checked.
                    List<MappingDataGeneric> cookieDrives = drives.Where(x => x.AuthCheckUrl.ToString().StartsWith(cookieContainer.Key)).ToList();
                    bool reCheckSuccess = false;
                    foreach (MappingDataGeneric drive in cookieDrives)
                    {
                        logger.Entry(39585, System.Diagnostics.EventLogEntryType.Warning, true, $" {drive.AuthCheckUrl}");
                        bool authCheck = true;
                        results[drive.lanlalorId].Cookies = cookieContainer.Value;
                        if (!reCheckSuccess)
                            authCheck = checkSPO(results[drive.lanlalorId]);
                        results[drive.lanlalorId].IsSuccessful = authCheck;
                        if (authCheck)
                            reCheckSuccess = true;
                    }
                    // If no drive under a cookie key passes checkSPO, the global
                    // AuthProblemDetected flag records the failure too.
                    if (!reCheckSuccess)
                    {
                        logger.Entry(39593, System.Diagnostics.EventLogEntryType.Warning, true, $"");
                        UserDetails.AuthProblemDetected = true;
                    }
                }

                foreach (AuthenticationResult result in results.Values)
                {
                    result.Username = authResult.Account.Username;
                    result.AccessToken = authResult.AccessToken; // Set the Azure Access Token (Delegated Graph permissions), if the user doesn't do any file related activities, this can be used to query their email
                    // In a graph-only sign-in every result counts as successful. Otherwise a
                    // result keeps the success it already had.
                    result.IsSuccessful |= graphOnly; //if this is a graph only auth, then the result will still be successful
                    // Each result takes the cookies of the first result on the same host. The
                    // Guid.Empty placeholder has no AuthUrl, so it gets no cookies.
                    result.Cookies = results.Values.FirstOrDefault(c => c.AuthUrl != null && c.AuthUrl.Host.Equals(result.AuthUrl.Host))?.Cookies;
                    // The SharePoint token is requested for each result with cookies in turn, so two
                    // drives on one host cause two token requests. Any failure in GetSharePointToken
                    // is rethrown and ends the whole call.
                    if (result.Cookies != null)
                        result.SPOAuthToken = await GetSharePointToken(authResult.Account, authResult.AccessToken, authResult.AuthenticationResultMetadata.TokenEndpoint, result.Cookies.Domain); //Using the Graph token, request a Sharepoint specific token
                    logger.Entry(39586, System.Diagnostics.EventLogEntryType.Warning, true, $" {result.AuthUrl}");
                }
                if (retry < MaxRetryCount)
                {
                    // Single throws if a failed key has no matching drive in the list, which is
                    // the case for the Guid.Empty placeholder.
                    List<MappingDataGeneric> failedUrls = results.Where(x => x.Value.IsSuccessful == false).
                        Select(x => drives.Single(y => y.lanlalorId == x.Key)).ToList();
                    if (failedUrls.Count > 0)
                    {
                        // The nested call runs with retry + 1, so this call stack goes at most
                        // MaxRetryCount + 1 levels deep. Only successful retry results replace the
                        // current ones, so a failed retry never overwrites an existing result.
                        Dictionary<Guid, AuthenticationResult> failedResults = await AcquireUserToken(failedUrls, retry + 1);
                        foreach (KeyValuePair<Guid, AuthenticationResult> result in failedResults.Where(x => x.Value.IsSuccessful == true))
                        {
                            results[result.Key] = result.Value;
                        }
                    }
                }
            }
            else if (authResult != null)
            {
                logger.Entry(39587, System.Diagnostics.EventLogEntryType.Warning, true, $"");
            }
            else
            {
                logger.Entry(39588, System.Diagnostics.EventLogEntryType.Warning, true, $"");
            }

            return results; // Return the results
        }

        /// <summary>
        /// Calls the token endpoint directly with the refresh token read from the serialized MSAL
        /// cache, asking for a Sites.Read.All token for the SharePoint host without any user
        /// interaction. It returns null when the cache is empty and rethrows any other failure.
        /// </summary>
        private static async Task<SharePointAuthenticationData> GetSharePointToken(IAccount account, string graphAccessToken, string tokenEndpoint, Uri domain)
        {
            SharePointAuthenticationData result = new SharePointAuthenticationData();
            //The refresh token is accessed, and a http request to the MSAL token endpoint is made (for the specific SharePoint URI), using the refresh token to get an appropriate access token. No user interaction is required, and the refresh token should outlive the web session.
            try
            {
                JObject cache = MsalTokenCacheHelper.UserTokenCache;
                if (cache == null)
                {
                    MsalAuthManager.logger.Entry(11111, System.Diagnostics.EventLogEntryType.Information, true, "The user token cache is null");
                    return null;
                }

                // The environment is taken from the first AppMetadata entry, so the key below
                // matches only when that entry belongs to the signed-in account's cloud.
                string environment = cache["AppMetadata"].Children().ToList().Children().First()["environment"].ToString();
                // This must match the cache's refresh-token key: home account id, environment, the
                // "refreshtoken" kind, client id, then an empty realm and target, which gives the
                // two trailing dashes.
                string RefreshTokenKey = $"{account.HomeAccountId.Identifier}-{environment}-refreshtoken-{GeneralSettings.AzureApp.AzureAppId}--";
                string refreshToken = (string)cache["RefreshToken"][RefreshTokenKey]["secret"];

                MsalAuthManager.logger.Entry(11111, System.Diagnostics.EventLogEntryType.Information, true, "Retrieving sharepoint tokens using the MSAL token");
                using HttpClient client = new HttpClient();
                MsalAuthManager.logger.Entry(11111, System.Diagnostics.EventLogEntryType.Information, true, "Getting token for domain " + domain.ToString());
                Dictionary<string, string> tokenBody = new Dictionary<string, string>()
                        {
                            { "grant_type", "refresh_token" },
                            { "client_id", GeneralSettings.AzureApp.AzureAppId },
                            { "scope", $"{domain.ToString()}Sites.Read.All" }, // Request the Graph permission (from the SharePoint Resource)
                            { "refresh_token", refreshToken }
                        };
                MsalAuthManager.logger.Entry(11111, System.Diagnostics.EventLogEntryType.Information, true, "The token endpoint is: " + tokenEndpoint);
                HttpResponseMessage response = await client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(tokenBody));
                string responseString = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // The expiry time is computed from the moment the response is parsed, not the
                    // moment it was sent, so the token looks valid slightly longer than it really
                    // is.
                    if (double.TryParse(JObject.Parse(responseString)["expires_in"].ToString(), out double expiresIn))
                    {
                        DateTimeOffset getExpiryTime = DateTime.UtcNow.AddSeconds(expiresIn);

                        // A non-default port is kept in the host, for example host:8443. The
                        // default port is dropped.
                        string domainHost = domain.IsDefaultPort ? domain.Host : $"{domain.Host}:{domain.Port}";

                        result = new SharePointAuthenticationData(domain.Scheme, domainHost, JObject.Parse(responseString)["access_token"].ToString(), getExpiryTime);
                    }
                    else
                    {
                        MsalAuthManager.logger.Entry(11111, System.Diagnostics.EventLogEntryType.Information, true, $"Could not get sharepoint expiry time for {domain.ToString()} to expire in {expiresIn}");
                        throw new Exception("No expiry time on the SPO Token");
                    }
                }
                else
                {
                    MsalAuthManager.logger.Entry(11111, System.Diagnostics.EventLogEntryType.Error, true, $"Could not get sharepoint token for {domain.ToString()}: {response.StatusCode} {responseString}");
                    throw new Exception($"{response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                logger.Entry(11111, System.Diagnostics.EventLogEntryType.Error, true, $"There is a problem with getting the sharepoint token: {ex}");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Tries the sign-in stages in order until one succeeds or the stages run out. A graph-only
        /// sign-in starts with the silent and integrated stages, while a SharePoint sign-in goes
        /// straight to the web UI so that the custom UI can collect cookies. Returns null if every
        /// stage fails.
        /// </summary>
        private static async Task<Microsoft.Identity.Client.AuthenticationResult> Authenticate(IWebUiFactory customUiFactory,bool graphOnly)
         {

            Microsoft.Identity.Client.AuthenticationResult authResult = null;
            List<string> authStages = graphOnly ? new List<string>() { "Silent Refresh", "IWA", "Interactive Never/SilentUI Refresh", "Interactive WebUI Refresh" } : new List<string>() { "Interactive Never/SilentUI Refresh", "Interactive WebUI Refresh" };

            // Dictionary for function dispatch
                Dictionary<string, Func<Task<Microsoft.Identity.Client.AuthenticationResult>>> authFunctions = new()
            {
                {
                    "Silent Refresh", async () => await clientApp
                        .AcquireTokenSilent(scopes, loginHint)
                        .WithForceRefresh(true)
                        .ExecuteAsync() //Refresh the token (i.e. second or later token attempts)
                },
                {
                    "IWA", async () => await clientApp
                        .AcquireTokenByIntegratedWindowsAuth(scopes)
                        .WithUsername(loginHint)
                        .ExecuteAsync(CancellationToken.None)
                },
                {
                    "Interactive Never/SilentUI Refresh", async () => await clientApp
                        .AcquireTokenInteractive(scopes)
                        .WithLoginHint(loginHint) //For non-ADFS authentication, the UPN/email address can be provided to AAD directly
                        .WithPrompt(Microsoft.Identity.Client.Prompt.Never)
                        .WithCustomWebUi(customUiFactory.GetCustomWebUi(true))
                        .ExecuteAsync()
                },
                {
                    "Interactive WebUI Refresh", async () => await clientApp
                        .AcquireTokenInteractive(scopes) //The initial token attempt, if the user is first time logging in (30 minutes or more since last login)
                        .WithLoginHint(loginHint) //For non-ADFS authentication, the UPN/email address can be provided to AAD directly
                        .WithPrompt(GeneralSettings.AuthUIPromptType)
                        .WithCustomWebUi(customUiFactory.GetCustomWebUi(false))
                        .WithExtraQueryParameters("hsu=1")
                        .ExecuteAsync()
                }
            };
            // This limit counts only errors that reach the default case (stages skipped by the
            // settings aside), across all stages combined. Moving on to the next stage does not reset it.
            int maxRetryCount = 3;

            // Initialization
            string authStage = authStages.First(); // New auth stage, if the distributed auth fails.
            int retryCount = 0; // Number of retries

            bool retry = false;
            TimeSpan delay = TimeSpan.FromSeconds(5);

            do
            {
                try
                {
                    logger.Entry(39571, System.Diagnostics.EventLogEntryType.Information, true, $" {authStage}");
                    retry = false;
                    // Skipped stages are signalled by throwing an exception with a fixed message,
                    // which the default case then matches by text, so these message strings must
                    // stay as they are.
                    if (authStage == "IWA" && FlagsHelper.IsSet(MasterSettings.NoIWAAuth, GeneralSettings.MasterOptions)) //checking to see if we should skip the iwa check
                        throw new Exception("SkippingIWA");
                    if (authStage == "Interactive Never/SilentUI Refresh" && FlagsHelper.IsSet(MasterSettings.NoSilentAuth, GeneralSettings.MasterOptions)) //checking to see if we should skip the silent auth check
                        throw new Exception("NoSilentAuth");

                    authResult = await authFunctions[authStage]();
                }
                catch (Exception ex)
                {
                    switch (ex)
                    {
                        case MsalUiRequiredException msalUiEx:
                            {
                                logger.Entry(39573, System.Diagnostics.EventLogEntryType.Information, true, $" {msalUiEx.Classification} with stage {authStage}");
                                // When the last stage fails, retry becomes false and authResult
                                // stays null.
                                int nextStageIndex = authStages.IndexOf(authStage) + 1;
                                retry = nextStageIndex < authStages.Count;
                                authStage = retry ? authStages[nextStageIndex] : authStage;
                                break;
                            }
                        case MsalClientException msalIWANotSupported:
                            {
                                logger.Entry(39574, System.Diagnostics.EventLogEntryType.Information, true, $" {msalIWANotSupported.Message} with stage {authStage}");
                                int nextStageIndex = authStages.IndexOf(authStage) + 1;
                                retry = nextStageIndex < authStages.Count;
                                authStage = retry ? authStages[nextStageIndex] : authStage;
                                break;
                            }
                        // A service error other than consent_required, interaction_required or
                        // temporarily_unavailable (retried below) ends the loop with no further stage.
                        case MsalServiceException msalEx when msalEx.ErrorCode != "temporarily_unavailable":
                            {
                                retry = false;
                                if (msalEx.ErrorCode == "consent_required")
                                {
                                    logger.Entry(39577, System.Diagnostics.EventLogEntryType.Warning, true);
                                    int nextStageIndex = authStages.IndexOf(authStage) + 1;
                                    retry = nextStageIndex < authStages.Count;
                                    authStage = retry ? authStages[nextStageIndex] : authStage;
                                }
                                else if (msalEx.ErrorCode == "interaction_required")
                                {
                                    logger.Entry(39582, System.Diagnostics.EventLogEntryType.Warning, true, $"{msalEx.Message}");
                                    int nextStageIndex = authStages.IndexOf(authStage) + 1;
                                    retry = nextStageIndex < authStages.Count;
                                    authStage = retry ? authStages[nextStageIndex] : authStage;
                                }
                                else
                                    logger.Entry(39578, System.Diagnostics.EventLogEntryType.Warning, true, $" {msalEx.ErrorCode} / {msalEx.Message}");
                                break;
                            }

                        default:
                            {
                                // Default exception handling; a stage skipped by the settings takes no retry and no delay
                                bool skipped = ex.Message == "SkippingIWA" || ex.Message == "NoSilentAuth";
                                retry = skipped || ++retryCount < maxRetryCount;
                                if (retry)
                                {
                                    int delayMilliseconds = (int)delay.TotalMilliseconds;

                                    // Only temporarily_unavailable passes the service case above.
                                    if (ex is MsalServiceException msalEx && msalEx.ErrorCode == "temporarily_unavailable")
                                    {
                                        logger.Entry(39575, System.Diagnostics.EventLogEntryType.Error, true, $" {ex.Message}");
                                        var retryAfter = msalEx.Headers?.RetryAfter;
                                        if (retryAfter?.Delta.HasValue == true)
                                            delayMilliseconds = (int)retryAfter.Delta.Value.TotalMilliseconds;
                                        else if (retryAfter?.Date.HasValue == true)
                                            delayMilliseconds = Math.Max(0, (int)(retryAfter.Date.Value - DateTimeOffset.UtcNow).TotalMilliseconds);
                                    }
                                    else
                                    {
                                        if ((authStage == "IWA" && FlagsHelper.IsSet(MasterSettings.NoIWAAuth, GeneralSettings.MasterOptions)) || ex.Message == "SkippingIWA" || ex.Message == "NoSilentAuth")
                                        {
                                            if (ex.Message == "SkippingIWA") logger.Entry(39589, System.Diagnostics.EventLogEntryType.Warning, true);
                                            else logger.Entry(39590, System.Diagnostics.EventLogEntryType.Warning, true, $" {ex.Message}");
                                            int nextStageIndex = authStages.IndexOf(authStage) + 1;
                                            retry = nextStageIndex < authStages.Count;
                                            authStage = retry ? authStages[nextStageIndex] : authStage;
                                        }
                                        else if (authStage == "IWA")
                                        {
                                            logger.Entry(39591, System.Diagnostics.EventLogEntryType.Error, true, $" {ex.Message}");
                                        }
                                        else
                                        {
                                            logger.Entry(39572, System.Diagnostics.EventLogEntryType.Error, true, $" {ex.Message}");
                                            if (authStage == "Silent Refresh") //if its silent refresh and STILL failing, its likely the cache is corrupted so lets clear it out to resolve it
                                            {
                                                logger.Entry(33333, System.Diagnostics.EventLogEntryType.Information, true, $"Failure due to silent refresh and most likely corruped auth token cache, clearing and retrying");
                                                try
                                                {
                                                    Directory.Delete(GeneralSettings.fileDataBase, true);
                                                    File.Delete(GeneralSettings.fileDataBase + ".dat");
                                                }
                                                catch (Exception ex2)
                                                {
                                                    logger.Entry(33333, System.Diagnostics.EventLogEntryType.Warning, true, $"Unable to delete the login info from app data with exception " + ex2.Message);
                                                }
                                            }
                                        }
                                    }

                                    // The delay grows with each attempt, for example 5 s after the
                                    // first default error and 10 s after the second. Skipped
                                    // stages do not wait.
                                    if (!skipped) await Task.Delay(delayMilliseconds * retryCount);
                                }
                                else
                                {
                                    logger.Entry(39576, System.Diagnostics.EventLogEntryType.Error, true, $" {ex.Message}");
                                }
                                break;
                            }
                    }
                }
            }
            while (retry);
            return authResult;
        }

        /// <summary>
        /// Makes a blocking call to Graph /me with the cached token. Any status other than 200, or
        /// any exception, counts as needing sign-in.
        /// </summary>
        private static bool checkMSGraph(AuthenticationResult result)
        {
            if (result.AccessToken == null) return false;
            try
            {
                AuthenticationHeaderValue headers = new AuthenticationHeaderValue("Bearer", result.AccessToken);
                HttpClientResponse response = HttpUtility.SendHttpRequestRetry(
                    uri: AzureEndpoints.GraphEndpoint,
                    route: "v1.0/me",
                    method: HttpMethod.Get,
                    followRedirect: false,
                    headers: headers).GetAwaiter().GetResult();
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    logger.Entry(39579, System.Diagnostics.EventLogEntryType.Warning, true, string.Format(" {0}", result.AuthUrl));
                else
                {
                    logger.Entry(39578, System.Diagnostics.EventLogEntryType.Warning, true, string.Format(" {0}", result.AuthUrl));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Entry(39581, System.Diagnostics.EventLogEntryType.Warning, true, $" " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes a blocking request to the check URL with the stored SharePoint cookies, following
        /// redirects. Only a final 200 counts as signed in. The retry argument is not used.
        /// </summary>
        private static bool checkSPO(AuthenticationResult result, int retry=0)
        {
            if (result.Cookies?.SharepointFedAuth == null) return false;
            Uri uri = result.AuthUrl;
            CookieContainer cookies = new CookieContainer();
            cookies.Add(uri, new Cookie("FedAuth", result.Cookies.SharepointFedAuth));
            // rtFa is always sent, as an empty value when none is stored. FedAuth alone decides
            // whether the check runs at all.
            cookies.Add(uri, new Cookie("rtFa", result.Cookies.SharepointRtFa ?? ""));
            if (!string.IsNullOrEmpty(result.Cookies.SharepointRspContext))
                cookies.Add(uri, new Cookie("RpsContextCookie", result.Cookies.SharepointRspContext));
            if (!string.IsNullOrEmpty(result.Cookies.SharepointCCSInfo))
                cookies.Add(uri, new Cookie("CCSInfo", result.Cookies.SharepointCCSInfo));
            HttpClientResponse response = HttpUtility.SendHttpRequestRetry(
                uri: result.AuthUrl,
                route: null,
                method: HttpMethod.Get,
                cookies: cookies,
                followRedirect: true).GetAwaiter().GetResult();
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                logger.Entry(39568, System.Diagnostics.EventLogEntryType.Information, true, string.Format("{0}", result.AuthUrl));
                return true;
            }
            else
            {
                logger.Entry(39567, System.Diagnostics.EventLogEntryType.Information, true, string.Format("{0}", result.AuthUrl));
                return false;
            }
        }

    }
}
