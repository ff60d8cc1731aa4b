using FENDAVIO.Helper.MSAL.Custom;
using LANLALOR.CDM.Models;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FENDAVIO.Helper.MSAL.WebView.Custom
{
    /// <summary>
    /// Sign-in in WebView2 (GeneralSettings.UseWebView2), with the runtime folder and user data
    /// folder from WebViewBrowserPath and WebViewUserPath; cookies come from its cookie manager.
    /// </summary>
    public class WebUiFactory : BrowserWebUiFactory
    {
        public WebUiFactory(List<string> urlsToAuth, string loginHint) : base(urlsToAuth, loginHint)
        {
        }

        protected override Control CreateBrowser(Func<Uri, bool> navigating, Action<Uri> completed)
        {
            WebView2 browser = new WebView2
            {
                CreationProperties = new CoreWebView2CreationProperties
                {
                    BrowserExecutableFolder = string.IsNullOrEmpty(GeneralSettings.WebViewBrowserPath) ? null : GeneralSettings.WebViewBrowserPath,
                    UserDataFolder = string.IsNullOrEmpty(GeneralSettings.WebViewUserPath) ? null : GeneralSettings.WebViewUserPath
                }
            };
            browser.NavigationStarting += (s, e) => e.Cancel = navigating(new Uri(e.Uri));
            browser.NavigationCompleted += (s, e) => completed(browser.Source);
            return browser;
        }

        protected override void Navigate(Control browser, Uri uri) => ((WebView2)browser).Source = uri;

        protected override async Task<Dictionary<string, string>> GetCookiesAsync(Control browser, Uri uri)
        {
            var found = await ((WebView2)browser).CoreWebView2.CookieManager.GetCookiesAsync(uri.ToString());
            return found.GroupBy(c => c.Name).ToDictionary(g => g.Key, g => g.First().Value);
        }
    }
}
