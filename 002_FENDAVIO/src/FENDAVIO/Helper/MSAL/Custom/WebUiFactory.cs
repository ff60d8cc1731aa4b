using LANLALOR.CDM.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FENDAVIO.Helper.MSAL.Custom
{
    /// <summary>
    /// Sign-in in the WinForms WebBrowser (Internet Explorer engine). Its cookies live in the
    /// WinINet store, which CookieHandler.GetCookie reads with the HttpOnly ones.
    /// </summary>
    public class WebUiFactory : BrowserWebUiFactory
    {
        public WebUiFactory(List<string> urlsToAuth, string loginHint) : base(urlsToAuth, loginHint)
        {
        }

        protected override Control CreateBrowser(Func<Uri, bool> navigating, Action<Uri> completed)
        {
            WebBrowser browser = new WebBrowser { ScriptErrorsSuppressed = !FlagsHelper.IsSet(MasterSettings.DoNotSuppressJSError, GeneralSettings.MasterOptions) };
            browser.Navigating += (s, e) => e.Cancel = navigating(e.Url);
            browser.DocumentCompleted += (s, e) => completed(e.Url);
            return browser;
        }

        protected override void Navigate(Control browser, Uri uri) => ((WebBrowser)browser).Navigate(uri);

        protected override Task<Dictionary<string, string>> GetCookiesAsync(Control browser, Uri uri)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in (CookieHandler.GetCookie(uri.ToString()) ?? string.Empty).Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) result[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            return Task.FromResult(result);
        }
    }
}
