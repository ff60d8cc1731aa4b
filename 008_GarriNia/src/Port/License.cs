// GarriNiaConnect imports this namespace; WindowLicenseViewModel uses License without a using.
global using GarriNia.Port;

using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GarriNia.Port
{
    /// <summary>
    /// Licence state of the add-in. Only the activation server decides: a key counts as licensed
    /// when the server confirms it for this machine; without a stored key or without an answer the
    /// add-in stays unlicensed.
    /// </summary>
    public static class License
    {
        /// <summary>
        /// Registry key (HKCU) that holds the settings <c>LicenseServer</c> and the stored
        /// <c>LicenseKey</c>.
        /// </summary>
        public const string SettingsKeyPath = @"Software\GarriNia\W-Pferd";

        private const string DefaultServer = "http://localhost:8731/license/";
        private const string ConfirmedAnswer = "confirmed";

        /// <summary>
        /// Drives the ribbon callbacks; set by CheckLicense.
        /// </summary>
        public static bool IsLicensed { get; set; }

        /// <summary>
        /// Address of the activation server, from the setting <c>LicenseServer</c>.
        /// </summary>
        private static string ServerAddress
        {
            get
            {
                string? server = ReadSetting("LicenseServer");
                return string.IsNullOrWhiteSpace(server) ? DefaultServer : server!.TrimEnd('/') + "/";
            }
        }

        /// <summary>
        /// Asks the activation server whether the stored key is valid for this machine and sets
        /// IsLicensed accordingly.
        /// </summary>
        public static void CheckLicense()
        {
            string? key = ReadSetting("LicenseKey");
            if (string.IsNullOrWhiteSpace(key))
            {
                IsLicensed = false;
                return;
            }

            // Runs on a pool thread, so a caller on the WPF dispatcher cannot deadlock on the wait.
            IsLicensed = Task.Run(() => AskServerAsync("check", key!)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Activates the key for this machine on the server; false when the server refuses it (for
        /// example because the key is in use elsewhere) or cannot be reached.
        /// </summary>
        public static Task<bool> TryActivateOnlineAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return Task.FromResult(false);
            }

            return AskServerAsync("activate", key.Trim());
        }

        /// <summary>
        /// Stores the key for the next CheckLicense.
        /// </summary>
        public static void SaveLicense(string key)
        {
            using RegistryKey settings = Registry.CurrentUser.CreateSubKey(SettingsKeyPath);
            settings.SetValue("LicenseKey", key?.Trim() ?? string.Empty);
        }

        private static async Task<bool> AskServerAsync(string action, string key)
        {
            try
            {
                using var client = new WebClient();
                var form = new NameValueCollection
                {
                    ["key"] = key,
                    ["machine"] = Environment.MachineName,
                };
                // A status other than success throws a WebException and counts as refused.
                byte[] answer = await client.UploadValuesTaskAsync(new Uri(ServerAddress + action), form).ConfigureAwait(false);
                return string.Equals(Encoding.UTF8.GetString(answer).Trim(), ConfirmedAnswer, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // No answer from the server is no confirmation.
                return false;
            }
        }

        private static string? ReadSetting(string name)
        {
            using RegistryKey? settings = Registry.CurrentUser.OpenSubKey(SettingsKeyPath);
            return settings?.GetValue(name) as string;
        }
    }
}
