using LANLALOR.CDM.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

// In namespace FENDAVIO (not FENDAVIO.Helper) so that files importing both FENDAVIO.Helper and
// System.Web still resolve HttpUtility to this class without ambiguity.
namespace FENDAVIO
{
    /// <summary>
    /// Every Graph and SharePoint call goes through SendHttpRequestRetry. The number of attempts,
    /// the number of requests in flight and the pause between attempts come from the refresh-mode
    /// settings (HttpMaxRetries, ConcurrentHttpRequests, ConcurrentHttpRequestDelayInMs).
    /// </summary>
    public static class HttpUtility
    {
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);
        private static int inFlight = 0;

        public static string UrlEncode(string value) => System.Web.HttpUtility.UrlEncode(value);

        /// <summary>
        /// Sends one request to uri + route. Throttling (429) and server errors (5xx) and failed
        /// connections are tried again, up to HttpMaxRetries attempts in all, waiting
        /// Retry-After or the delay times the attempt number; the last status is returned, and
        /// the last exception is thrown when no attempt got an answer. Other statuses are
        /// returned at once.
        /// </summary>
        public static async Task<HttpClientResponse> SendHttpRequestRetry(Uri uri, string route, HttpMethod method, bool followRedirect = false,
            AuthenticationHeaderValue headers = null, CookieContainer cookies = null, string content = null, string contentType = null,
            Dictionary<string, string> additionalHeaders = null, bool noRetry = false, bool logContents = false)
        {
            Uri target = string.IsNullOrEmpty(route) ? uri : new Uri(uri, route);
            int maxAttempts = noRetry ? 1 : Math.Max(1, GeneralSettings.HttpMaxRetries);
            int delayMs = Math.Max(0, GeneralSettings.ConcurrentHttpRequestDelayInMs);
            HttpClientResponse result = null;
            Exception lastError = null;

            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                TimeSpan? retryAfter = null;
                // Waits for a free slot while ConcurrentHttpRequests requests are in flight.
                while (Interlocked.Increment(ref inFlight) > Math.Max(1, GeneralSettings.ConcurrentHttpRequests))
                {
                    Interlocked.Decrement(ref inFlight);
                    await Task.Delay(Math.Max(10, delayMs));
                }
                try
                {
                    using (HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = followRedirect, UseCookies = cookies != null })
                    {
                        if (cookies != null) handler.CookieContainer = cookies;
                        using (HttpClient client = new HttpClient(handler))
                        using (HttpRequestMessage request = new HttpRequestMessage(method, target))
                        {
                            request.Headers.Authorization = headers;
                            if (additionalHeaders != null)
                                foreach (var header in additionalHeaders) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            if (content != null)
                                request.Content = new StringContent(content, Encoding.UTF8, contentType ?? "application/json");
                            using (HttpResponseMessage response = await client.SendAsync(request))
                            {
                                result = new HttpClientResponse { StatusCode = response.StatusCode, Contents = await response.Content.ReadAsStringAsync() };
                                retryAfter = response.Headers.RetryAfter?.Delta;
                            }
                        }
                    }
                    lastError = null;
                    if (logContents) log.Entry(33333, EventLogEntryType.Information, true, $"{method} {target} {result.StatusCode}: {result.Contents}");
                    if ((int)result.StatusCode != 429 && (int)result.StatusCode < 500) return result;
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    result = null;
                }
                finally
                {
                    Interlocked.Decrement(ref inFlight);
                }
                log.Entry(33333, EventLogEntryType.Warning, true, $"{method} {target} attempt {attempt}/{maxAttempts}: {(lastError != null ? lastError.Message : result.StatusCode.ToString())}");
                if (attempt < maxAttempts) await Task.Delay(retryAfter ?? TimeSpan.FromMilliseconds(delayMs * attempt));
            }
            if (lastError != null) throw lastError;
            return result;
        }
    }
}
