using System;
using System.IO;
using System.Linq;
using CDMOfficeComShared.Helpers;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using Microsoft.Win32;
using Xunit;

namespace FENDAVIO.Tests
{
    /// <summary>
    /// The session pass writes the mapped drives where the Office add-ins (006) read them.
    /// </summary>
    public class CoAuthMappingsWriterTests : IDisposable
    {
        static readonly string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper", "CoAuthMappings.json");
        readonly string saved = File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : null;

        public void Dispose()
        {
            MappingDataList.AllMappings.Clear();
            UserDetails.IsAuthenticated = false;
            if (saved != null) File.WriteAllText(ConfigPath, saved);
            else File.Delete(ConfigPath);
        }

        static MappingDataGeneric Drive(string letter, string url, bool mapped, bool converged = false) => new MappingDataGeneric
        {
            lanlalorId = Guid.NewGuid(),
            driveLetter = letter,
            primaryWebUrl = new Uri(url),
            successfullyMapped = mapped,
            isConverged = converged,
            driveStatus = DriveStatus.Online
        };

        static CoAuthConfig ReadBackAs006Does() =>
            new CoAuthMappings(new CDMOfficeComShared.Helpers.EventLogger(CDMOfficeComShared.Helpers.LogSource.CloudDriveMapper, false, null, false)).LoadConfigMappings();

        [Fact]
        public void MappedDrivesAreWrittenWhereTheAddInsReadThem()
        {
            GeneralSettings.CoAuthMappingConfig = ConfigPath;
            MappingDataList.AllMappings.Clear();
            MappingDataList.AllMappings.Add(Drive("s", "https://contoso.sharepoint.com/sites/finance/shared documents", true));
            MappingDataList.AllMappings.Add(Drive("T", "https://contoso.sharepoint.com/sites/hr/documents", false));
            MappingDataList.AllMappings.Add(Drive("U", "https://contoso.sharepoint.com/", true, converged: true));

            TimerControls.WriteCoAuthMappings();

            var item = Assert.Single(ReadBackAs006Does().MappingItems);
            Assert.Equal('S', item.DriveLetter);
            Assert.Equal("https://contoso.sharepoint.com/sites/finance/shared documents", item.RemoteUrl);
        }

        [Fact]
        public void SessionPassReportsTheDriveWindowsCouldNotMapAndLeavesItOut()
        {
            GeneralSettings.CoAuthMappingConfig = ConfigPath;
            UserDetails.IsAuthenticated = true;
            UserDetails.SignedOut = false;
            MappingDataList.AllMappings.Clear();
            MappingDataList.AllMappings.Add(Drive("T", "https://contoso.sharepoint.com/sites/hr/documents", false));

            bool allMapped = TimerControls.SessionHandler(false, false, true);

            Assert.False(allMapped);
            Assert.False(MappingDataList.AllMappings[0].successfullyMapped);
            Assert.Empty(ReadBackAs006Does().MappingItems);
        }
    }

    /// <summary>
    /// The trusted locations CoAuth gives Office for the mapped drives, with Word found where
    /// Windows lists its program.
    /// </summary>
    public class CoAuthSafeLocationTests : IDisposable
    {
        const string WordPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\winword.exe";
        const string ProtectedView = @"software\Microsoft\Office\16.0\Word\Security\ProtectedView";
        // The first key of each path that the test or the code under test creates.
        readonly string machineKey = FirstMissing(Registry.LocalMachine, WordPath), userKey = FirstMissing(Registry.CurrentUser, ProtectedView);

        static string FirstMissing(RegistryKey hive, string path)
        {
            var parts = path.Split('\\');
            for (int n = 1; n <= parts.Length; n++)
                using (var key = hive.OpenSubKey(string.Join("\\", parts, 0, n)))
                    if (key == null) return string.Join("\\", parts, 0, n);
            return null;
        }

        public void Dispose()
        {
            MappingDataList.AllMappings.Clear();
            if (machineKey != null) Registry.LocalMachine.DeleteSubKeyTree(machineKey, false);
            if (userKey != null) Registry.CurrentUser.DeleteSubKeyTree(userKey, false);
        }

        [Fact]
        public void RemovingTheSafeLocationsPutsProtectedViewBack()
        {
            Assert.NotNull(userKey);
            using (var key = Registry.LocalMachine.CreateSubKey(WordPath)) key.SetValue("", typeof(CoAuth).Assembly.Location);
            var coAuth = new CoAuth(new Logger.EventLogger(Logger.LogSource.CloudDriveMapper));
            MappingDataList.AllMappings.Clear();
            MappingDataList.AllMappings.Add(new MappingDataGeneric { driveLetter = "S", successfullyMapped = true });

            coAuth.AddSafeLocations();
            // Read under the name CoAuth gives the key, trailing backslash and all: Mono's registry
            // keeps the unsaved value under that name.
            using (var key = Registry.CurrentUser.OpenSubKey(ProtectedView + "\\")) Assert.Equal(1, key?.GetValue("DisableInternetFilesInPV"));

            coAuth.RemoveSafeLocations();
            using (var key = Registry.CurrentUser.OpenSubKey(ProtectedView + "\\")) Assert.Null(key?.GetValue("DisableInternetFilesInPV"));
        }
    }
}
