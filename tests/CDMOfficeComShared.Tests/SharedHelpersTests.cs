using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CDMOfficeComShared.Helpers;
using LANLALOR.CDM.Models;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CDMOfficeComShared.Tests
{
    public class CoAuthMappingsTests : IDisposable
    {
        static readonly string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper", "CoAuthMappings.json");
        readonly string saved = File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : null;
        readonly CoAuthMappings mappings = new CoAuthMappings(new EventLogger(LogSource.CloudDriveMapper, false, null, false));

        public void Dispose()
        {
            if (saved != null) File.WriteAllText(ConfigPath, saved);
            else File.Delete(ConfigPath);
        }

        void Write(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, json);
        }

        [Fact]
        public void ReadsTheMappingsFile()
        {
            Write("{\"MappingItems\":[{\"DriveLetter\":\"Z\",\"RemoteUrl\":\"https://t.sharepoint.com/sites/a/Shared Documents/\"}]}");
            var config = mappings.LoadConfigMappings();
            var item = Assert.Single(config.MappingItems);
            Assert.Equal('Z', item.DriveLetter);
            Assert.Equal("https://t.sharepoint.com/sites/a/Shared Documents/", item.RemoteUrl);
        }

        [Fact]
        public void MissingOrBrokenFileGivesNull()
        {
            File.Delete(ConfigPath);
            Assert.Null(mappings.LoadConfigMappings());
            Write("{ not json");
            Assert.Null(mappings.LoadConfigMappings());
        }
    }

    public class GenericHelperTests
    {
        [Fact]
        public void JoinsPartsWithSingleSlashes()
        {
            var helper = new GenericHelper(null);
            Assert.Equal("https://t/sites/a/dir/deck.pptx", helper.RemoteUrlGenerator("https://t/sites/a/", "/dir/", "", null, "deck.pptx"));
            Assert.Equal("https://t/sites/a/dir/sub/deck.pptx", helper.RemoteUrlGenerator("https://t/sites/a/", "\\dir\\sub", "deck.pptx"));
        }
    }

    public class CoAuthRegistryTests : IDisposable
    {
        const string Settings = @"SOFTWARE\TelmeMex\CloudDriveMapper\CoAuthSettings";
        const string Office = @"SOFTWARE\Microsoft\Office\97.3";
        readonly string exe = Path.Combine(Path.GetTempPath(), "cdm-office-" + Guid.NewGuid().ToString("N") + ".exe");
        readonly CoAuthRegistry registry = new CoAuthRegistry();
        readonly OfficeDetails office;
        readonly Dictionary<string, object> savedSettings; // null when there was no settings key

        public CoAuthRegistryTests()
        {
            // The tests start without the user's settings and put them back when done.
            using (var key = Registry.CurrentUser.OpenSubKey(Settings, true))
                if (key != null)
                {
                    savedSettings = new Dictionary<string, object>();
                    foreach (var name in key.GetValueNames())
                    {
                        savedSettings[name] = key.GetValue(name);
                        key.DeleteValue(name);
                    }
                }
            // Any managed assembly carries a file version; give OfficeDetails one it can read.
            File.Copy(typeof(CoAuthRegistryTests).Assembly.Location, exe);
            office = new OfficeDetails(exe, AppName.PowerPoint) { Version = "97.3" };
            registry.SetLogger(new EventLogger(LogSource.CloudDriveMapper, false, null, false));
        }

        public void Dispose()
        {
            File.Delete(exe);
            Registry.CurrentUser.DeleteSubKeyTree(Office, false);
            if (savedSettings == null) Registry.CurrentUser.DeleteSubKeyTree(Settings, false);
            else
                using (var key = Registry.CurrentUser.CreateSubKey(Settings))
                {
                    foreach (var name in key.GetValueNames()) key.DeleteValue(name);
                    foreach (var value in savedSettings) key.SetValue(value.Key, value.Value);
                }
        }

        void Profile(string name, string switched, string email)
        {
            Registry.CurrentUser.CreateSubKey(Office + @"\Common\Identity\Profiles\" + name).SetValue("LastSwitchedTime", switched);
            Registry.CurrentUser.CreateSubKey(Office + @"\Common\Identity\Identities\" + name).SetValue("EmailAddress", email);
        }

        [Fact]
        public void RemovesOnlyMatchingMruEntries()
        {
            var mru = Registry.CurrentUser.CreateSubKey(Office + @"\PowerPoint\User MRU\ADAL_1\File MRU");
            mru.SetValue("Item 1", @"[F00000000][T01D][O00000000]*/dir/Deck.pptx");
            mru.SetValue("Item 2", @"[F00000000][T01D][O00000000]*/dir/other.pptx");
            registry.RemoveFromMRU("/dir/deck.pptx", office);
            mru = Registry.CurrentUser.OpenSubKey(Office + @"\PowerPoint\User MRU\ADAL_1\File MRU");
            Assert.Equal(new[] { "Item 2" }, mru.GetValueNames());
        }

        [Fact]
        public void UserMatchFollowsLatestOfficeProfile()
        {
            Registry.CurrentUser.CreateSubKey(Settings).SetValue("LoggedInUser", "Ann@Contoso.com");
            Profile("old_1", "2020", "bob@contoso.com");
            Profile("new_1", "2024", "ann@contoso.com");
            Assert.True(registry.CompareOfficeUserNameWithCDM(office));

            Profile("newer_1", "2025", "bob@contoso.com");
            Assert.False(registry.CompareOfficeUserNameWithCDM(office));
        }

        [Fact]
        public void UserMatchFallsBackToServicesCacheAndFailsWithoutCdmUser()
        {
            Registry.CurrentUser.CreateSubKey(Office + @"\Common\Identity\Profiles\abc_AD").SetValue("LastSwitchedTime", "1");
            Registry.CurrentUser.CreateSubKey(Office + @"\Common\ServicesManagerCache\Identities\abc_AD\x-abc-y").SetValue("UserDisplayName", "ann@contoso.com");
            Assert.False(registry.CompareOfficeUserNameWithCDM(office));

            Registry.CurrentUser.CreateSubKey(Settings).SetValue("LoggedInUser", "ann@contoso.com");
            Assert.True(registry.CompareOfficeUserNameWithCDM(office));
        }

        [Fact]
        public void LogDetailsComeFromCoAuthSettings()
        {
            var key = Registry.CurrentUser.CreateSubKey(Settings);
            key.SetValue("WriteLogToFile", "/tmp/COMLog-%DATE%.txt");
            key.SetValue("Verbose", "True");
            key.SetValue("WriteToEventLog", "maybe");
            var details = registry.GetLogDetails();
            Assert.Equal("/tmp/COMLog-%DATE%.txt", details.WriteLogToFile);
            Assert.True(details.VerboseSetting);
            Assert.False(details.WriteToEventLog);
        }
    }

    public class EventLoggerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "cdm-log-" + Guid.NewGuid().ToString("N"));

        public EventLoggerTests() => Directory.CreateDirectory(dir);
        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void WritesDatedFileAndSkipsVerboseEntriesUnlessVerbose()
        {
            string pattern = Path.Combine(dir, "COMLog-%DATE%.txt");
            string file = pattern.Replace("%DATE%", DateTime.Now.ToString("M_d_yyyy"));

            new EventLogger(LogSource.CloudDriveMapper, false, pattern, false).Entry(22222, EventLogEntryType.Warning, true, "quiet");
            Assert.False(File.Exists(file));

            new EventLogger(LogSource.CloudDriveMapper, false, pattern, false).Entry(7, EventLogEntryType.Warning, false, "always");
            new EventLogger(LogSource.CloudDriveMapper, true, pattern, false).Entry(22222, EventLogEntryType.Information, true, "loud");
            var lines = File.ReadAllText(file);
            Assert.Contains(",Warning,7,always \r\n", lines);
            Assert.Contains(",Information,22222,loud \r\n", lines);
            Assert.DoesNotContain("quiet", lines);
        }

        [Fact]
        public void FalseOrEmptyPathWritesNoFile()
        {
            Directory.SetCurrentDirectory(dir);
            new EventLogger(LogSource.CloudDriveMapper, true, "false", false).Entry(1, EventLogEntryType.Error, false, "x");
            new EventLogger(LogSource.CloudDriveMapper, true, "", false).Entry(1, EventLogEntryType.Error, false, "x");
            Assert.Empty(Directory.GetFiles(dir));
        }
    }
}
