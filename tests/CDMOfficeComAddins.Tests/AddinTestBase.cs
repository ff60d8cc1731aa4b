using System;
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
    /// Mono), the signed-in user and Office's identity, and two recent-files entries of which the
    /// first names the test document. The stand-in Office programs lie in the test's own folder.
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

        protected AddinTestBase(string app, string exe, string mruPath)
        {
            mruKey = $@"{Office}\{app}\User MRU\ADAL_1\File MRU";
            record = Path.Combine(Dir, exe + ".args");
            File.Delete(record);
            Map('/');
            SignIn("ann@contoso.com");
            using (var key = Registry.CurrentUser.CreateSubKey(Office + @"\Common\Identity\Profiles\p1_ADAL")) key.SetValue("LastSwitchedTime", "1");
            using (var key = Registry.CurrentUser.CreateSubKey(Office + @"\Common\Identity\Identities\p1_ADAL")) key.SetValue("EmailAddress", "Ann@Contoso.com");
            using (var key = Registry.CurrentUser.CreateSubKey(mruKey))
            {
                key.SetValue("Item 1", "[F00000000][T01DA0000][O00000000]*" + mruPath);
                key.SetValue("Item 2", "[F00000000][T01DA0000][O00000000]*/docs/other.txt");
            }
        }

        public void Dispose()
        {
            File.Delete(ConfigPath);
            File.Delete(record);
            Registry.CurrentUser.DeleteSubKeyTree(Office, false);
            Registry.CurrentUser.DeleteSubKeyTree(Settings, false);
        }

        protected static void Map(char drive)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, "{\"MappingItems\":[{\"DriveLetter\":\"" + drive + "\",\"RemoteUrl\":\"https://contoso.sharepoint.com/sites/team/Shared Documents/\"}]}");
        }

        protected static void Unmap() => File.Delete(ConfigPath);

        protected static void SignIn(string user)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Settings)) key.SetValue("LoggedInUser", user);
        }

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
