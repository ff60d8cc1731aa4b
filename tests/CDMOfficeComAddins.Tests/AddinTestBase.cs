using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NetOffice.Tools;
using NetOffice.Tools.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CDMOfficeComAddins.Tests
{
    /// <summary>
    /// Sets up what an add-in reads: a mapping of the root '/' (drive letters have no root under
    /// Mono), the signed-in user and Office's identity (the most recent one), and two recent-files
    /// entries of which the first names the test document. The stand-in Office programs lie in the
    /// test's own folder. Dispose puts back the values and the mappings file it found and deletes
    /// the keys it created.
    /// A test that starts a handover waits for its end (the entry leaving the MRU), so that no
    /// add-in thread reaches into the next test's settings.
    /// </summary>
    public abstract class AddinTestBase : IDisposable
    {
        protected const string Online = "https://contoso.sharepoint.com/sites/team/Shared Documents/docs/";
        const string Settings = @"SOFTWARE\TelmeMex\CloudDriveMapper\CoAuthSettings";
        const string Office = @"SOFTWARE\Microsoft\Office\16.0";
        static readonly string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper", "CoAuthMappings.json");
        protected static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        readonly string mruKey, record;
        readonly string savedConfig = File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : null;
        readonly List<string> createdKeys = new List<string>();
        readonly Dictionary<(string path, string name), object> savedValues = new Dictionary<(string path, string name), object>();

        protected AddinTestBase(string app, string exe, string mruPath)
        {
            mruKey = $@"{Office}\{app}\User MRU\ADAL_1\File MRU";
            record = Path.Combine(Dir, exe + ".args");
            File.Delete(record);
            Map('/');
            SignIn("ann@contoso.com");
            // The add-ins take the identity whose LastSwitchedTime sorts last; this one sorts after
            // any already there.
            string latest;
            using (var profiles = Registry.CurrentUser.OpenSubKey(Office + @"\Common\Identity\Profiles"))
                latest = profiles?.GetSubKeyNames().Select(n => (string)profiles.OpenSubKey(n).GetValue("LastSwitchedTime")).Max();
            Set(Office + @"\Common\Identity\Profiles\p1_ADAL", "LastSwitchedTime", latest + "1");
            Set(Office + @"\Common\Identity\Identities\p1_ADAL", "EmailAddress", "Ann@Contoso.com");
            Set(mruKey, "Item 1", "[F00000000][T01DA0000][O00000000]*" + mruPath);
            Set(mruKey, "Item 2", "[F00000000][T01DA0000][O00000000]*/docs/other.txt");
        }

        public void Dispose()
        {
            if (savedConfig != null) File.WriteAllText(ConfigPath, savedConfig);
            else File.Delete(ConfigPath);
            File.Delete(record);
            foreach (var value in savedValues)
                using (var key = Registry.CurrentUser.OpenSubKey(value.Key.path, true))
                    if (value.Value != null) key?.SetValue(value.Key.name, value.Value);
                    else key?.DeleteValue(value.Key.name, false);
            foreach (var key in createdKeys) Registry.CurrentUser.DeleteSubKeyTree(key, false);
        }

        /// <summary>
        /// Sets a value, remembering the value it replaces and the topmost key of its path that
        /// was not there, for Dispose.
        /// </summary>
        void Set(string path, string name, string value)
        {
            string missing = null;
            for (string p = path; p.Length > 0 && Registry.CurrentUser.OpenSubKey(p) == null; p = p.Substring(0, Math.Max(p.LastIndexOf('\\'), 0)))
                missing = p;
            if (missing != null) createdKeys.Add(missing);
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                if (!savedValues.ContainsKey((path, name))) savedValues[(path, name)] = key.GetValue(name);
                key.SetValue(name, value);
            }
        }

        protected static void Map(char drive)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, "{\"MappingItems\":[{\"DriveLetter\":\"" + drive + "\",\"RemoteUrl\":\"https://contoso.sharepoint.com/sites/team/Shared Documents/\"}]}");
        }

        protected static void Unmap() => File.Delete(ConfigPath);

        protected void SignIn(string user) => Set(Settings, "LoggedInUser", user);

        /// <summary>Hands the add-in its Application as Office does, which raises OnConnection.</summary>
        protected static void Connect(IDTExtensibility2 addin, object application)
        {
            Array custom = new object[0];
            addin.OnConnection(application, ext_ConnectMode.ext_cm_AfterStartup, addin, ref custom);
        }

        /// <summary>The recent-files entries left.</summary>
        protected string[] Mru()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(mruKey))
                return key.GetValueNames().Select(n => (string)key.GetValue(n)).ToArray();
        }

        /// <summary>The arguments the stand-in program was started with, or null if it did not start in time.</summary>
        protected string[] Started(int ms = 10000) => WaitUntil(() => File.Exists(record), ms) ? File.ReadAllLines(record) : null;

        protected static bool WaitUntil(Func<bool> condition, int ms = 10000)
        {
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited >= ms) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
