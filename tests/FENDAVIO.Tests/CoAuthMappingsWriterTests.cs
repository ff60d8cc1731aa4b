using System;
using System.IO;
using System.Linq;
using CDMOfficeComShared.Helpers;
using LANLALOR.CDM.Models;
using Xunit;

namespace FENDAVIO.Tests
{
    /// <summary>
    /// The session pass writes the mapped drives where the Office add-ins (006) read them.
    /// </summary>
    public class CoAuthMappingsWriterTests : IDisposable
    {
        static readonly string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper", "CoAuthMappings.json");

        public void Dispose()
        {
            MappingDataList.AllMappings.Clear();
            UserDetails.IsAuthenticated = false;
            File.Delete(ConfigPath);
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
}
