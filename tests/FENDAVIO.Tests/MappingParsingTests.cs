using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using Xunit;
using DriveType = LANLALOR.CDM.Models.DriveType;

namespace FENDAVIO.Tests
{
    /// <summary>
    /// The licence's mapping lines (Letter[|]URL[|]Label[|]flags) turned into drives by the first,
    /// not yet signed-in pass of Main2.
    /// </summary>
    public class MappingParsingTests : IDisposable
    {
        public MappingParsingTests()
        {
            UserDetails.IsAuthenticated = false;
            MappingDataList.AllMappings.Clear();
        }

        public void Dispose()
        {
            MappingDataList.AllMappings.Clear();
        }

        // As ProcessMappings hands each line on (it cannot be compiled here: its error path stops
        // the WPF App, and Mono has no WPF).
        static List<MappingDataGeneric> Process(params string[] lines)
        {
            foreach (var raw in lines.Select(l => new RawDrive(l)))
                MappingHandler.DrivePrep(Regex.Split(raw.RawValue, @"\[\|\]"), CacheRetrieval.CheckLocal, raw.LanlalorId);
            return MappingDataList.AllMappings;
        }

        static MappingDataGeneric Drive(string letter) => MappingDataList.AllMappings.Single(m => m.driveLetter == letter);

        [Fact]
        public void LinesBecomeDrivesOfTheirKind()
        {
            var drives = Process(
                "S[|]https://Contoso.sharepoint.com/sites/Finance/Shared Documents[|]Finance[|]CreateAsFolder[|]AddToQuickAccess",
                "O[|]https://contoso-my.sharepoint.com/[mysite][|]My Files",
                "P[|]https://contoso-my.sharepoint.com/personal/ann_contoso_com/Documents[|]Ann");

            // Drives that are not converged go to the front, so the last line comes first.
            Assert.Equal(new[] { "P", "O", "S" }, drives.Select(d => d.driveLetter));

            var site = Drive("S");
            Assert.Equal(DriveType.SharePointStatic, site.driveType);
            Assert.Equal("Finance", site.driveLabel);
            Assert.Equal(new Uri("https://contoso.sharepoint.com/sites/finance/shared documents"), site.primaryWebUrl);
            Assert.True(site.createAsFolder && site.addToQuickAccess && !site.isCustomDrive);
            Assert.Equal(DriveStatus.Pending, site.driveStatus);

            Assert.Equal(DriveType.MyOneDrive, Drive("O").driveType);
            Assert.Equal(DriveStatus.Pending, Drive("O").driveStatus);
            Assert.False(Drive("O").createAsFolder);

            Assert.Equal(DriveType.ExternalOneDrive, Drive("P").driveType);
            Assert.Equal(DriveStatus.Online, Drive("P").driveStatus);
        }
    }
}
