using LANLALOR.CDM.Models;
using Microsoft.Win32;
using System.Windows;
using System.IO.Compression;

using Newtonsoft.Json;
using CDMRPC;



namespace FENDAVIO
{
    static class ReportDownloader
    {
        public static void AddTrustedZones()
        {
            addSite("sharepoint.com");
            addSite("identity-federation.example");
            addSite("telmemex.net");
        }

        private static void addSite(string domain)
        {
            try
            {
                // Per-user zone map: each domain gets a "*" subkey covering its subdomains. The
                // value 2 for https puts them in the Trusted sites zone.
                RegistryKey esc = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains", true);
                RegistryKey key = esc.CreateSubKey(domain);
                key = key.CreateSubKey("*");
                key.SetValue("https", 2);
                key.Close();
                esc.Close();
            }
            catch { }
        }
    }
}
