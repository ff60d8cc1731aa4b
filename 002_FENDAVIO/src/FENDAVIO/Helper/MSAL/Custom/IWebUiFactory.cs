using LANLALOR.CDM.Models;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FENDAVIO.Helper.MSAL.Custom
{
    /// <summary>
    /// Gives MSAL its embedded sign-in browser and hands back the SharePoint cookies that the same
    /// browser session collected, keyed by the SharePoint URL they were collected for.
    /// </summary>
    public interface IWebUiFactory
    {
        Dictionary<string, SharepointCookieContainer> GetSharepointCookies();
        ICustomWebUi GetCustomWebUi(bool silent);
    }

    /// <summary>
    /// The part both browsers share: a form on its own STA thread shows the sign-in page until it
    /// redirects to MSAL's redirect URI, then visits each SharePoint URL in turn and keeps its
    /// FedAuth, rtFa, RpsContextCookie and CCSInfo cookies. A silent window stays invisible and
    /// gives up after AuthTimeout; an interactive one waits for the user, and only the cookie
    /// visits are timed.
    /// </summary>
    public abstract class BrowserWebUiFactory : IWebUiFactory
    {
        private readonly List<string> urlsToAuth;
        private readonly Dictionary<string, SharepointCookieContainer> cookies = new Dictionary<string, SharepointCookieContainer>();

        protected BrowserWebUiFactory(List<string> urlsToAuth, string loginHint)
        {
            // loginHint already travels in MSAL's authorization URI.
            this.urlsToAuth = urlsToAuth ?? new List<string>();
        }

        public Dictionary<string, SharepointCookieContainer> GetSharepointCookies() => cookies;

        public ICustomWebUi GetCustomWebUi(bool silent) => new BrowserWebUi(this, silent);

        /// <summary>The browser control; navigating returns true to cancel a navigation, completed runs after each page.</summary>
        protected abstract Control CreateBrowser(Func<Uri, bool> navigating, Action<Uri> completed);

        protected abstract void Navigate(Control browser, Uri uri);

        /// <summary>Cookie name to value for the URI, HttpOnly cookies included.</summary>
        protected abstract Task<Dictionary<string, string>> GetCookiesAsync(Control browser, Uri uri);

        private void Run(Uri authorizationUri, Uri redirectUri, bool silent, TaskCompletionSource<Uri> tcs, CancellationToken cancellationToken)
        {
            Uri code = null, current = null;
            Queue<Uri> pending = new Queue<Uri>(urlsToAuth.Where(u => Uri.IsWellFormedUriString(u, UriKind.Absolute)).Select(u => new Uri(u)));
            using (Form form = new Form { Width = 520, Height = 680, StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = !silent, Opacity = silent ? 0 : 1 })
            using (System.Windows.Forms.Timer timeout = new System.Windows.Forms.Timer { Interval = GeneralSettings.AuthTimeout > 0 ? GeneralSettings.AuthTimeout : 30000 })
            {
                Control browser = null;
                void Finish(Exception error)
                {
                    timeout.Stop();
                    if (error == null) tcs.TrySetResult(code); else tcs.TrySetException(error);
                    form.Close();
                }
                void NextSite()
                {
                    if (pending.Count == 0) { Finish(null); return; }
                    current = pending.Dequeue();
                    if (!silent) { timeout.Stop(); timeout.Start(); }
                    Navigate(browser, current);
                }
                browser = CreateBrowser(uri =>
                {
                    if (code != null || !uri.ToString().StartsWith(redirectUri.ToString(), StringComparison.OrdinalIgnoreCase)) return false;
                    code = uri;
                    // A refused sign-in (error=… in the redirect) goes back to MSAL at once.
                    form.BeginInvoke(uri.Query.Contains("error=") ? () => Finish(null) : (Action)NextSite);
                    return true;
                }, async uri =>
                {
                    if (code == null || current == null || !uri.Host.Equals(current.Host, StringComparison.OrdinalIgnoreCase)) return;
                    Uri site = current;
                    Dictionary<string, string> found = await GetCookiesAsync(browser, site);
                    if (site != current || !found.TryGetValue("FedAuth", out string fedAuth) || !found.TryGetValue("rtFa", out string rtFa)) return;
                    found.TryGetValue("RpsContextCookie", out string rpsContext);
                    found.TryGetValue("CCSInfo", out string ccsInfo);
                    cookies[site.ToString()] = new SharepointCookieContainer { Domain = site, SharepointFedAuth = fedAuth, SharepointRtFa = rtFa, SharepointRspContext = rpsContext, SharepointCCSInfo = ccsInfo };
                    NextSite();
                });
                browser.Dock = DockStyle.Fill;
                form.Controls.Add(browser);
                // A timed-out sign-in needs the user; a timed-out cookie visit keeps what was collected.
                timeout.Tick += (s, e) => Finish(code == null ? new MsalUiRequiredException("interaction_required", "The sign-in page did not finish in time.") : null);
                form.FormClosed += (s, e) => tcs.TrySetException(new MsalClientException(MsalError.AuthenticationCanceledError, "The sign-in window was closed."));
                form.Load += (s, e) => { if (silent) timeout.Start(); Navigate(browser, authorizationUri); };
                using (cancellationToken.Register(() => form.BeginInvoke((Action)(() => Finish(new OperationCanceledException())))))
                    Application.Run(form);
            }
        }

        private class BrowserWebUi : ICustomWebUi
        {
            private readonly BrowserWebUiFactory factory;
            private readonly bool silent;

            public BrowserWebUi(BrowserWebUiFactory factory, bool silent)
            {
                this.factory = factory;
                this.silent = silent;
            }

            public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
            {
                TaskCompletionSource<Uri> tcs = new TaskCompletionSource<Uri>();
                Thread thread = new Thread(() =>
                {
                    try { factory.Run(authorizationUri, redirectUri, silent, tcs, cancellationToken); }
                    catch (Exception ex) { tcs.TrySetException(ex); }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                return tcs.Task;
            }
        }
    }
}
