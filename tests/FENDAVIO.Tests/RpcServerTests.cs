using System;
using System.IO;
using System.Linq;
using CDMRPC;
using FENDAVIO.Helper.RPC;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.RPC;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FENDAVIO.Tests
{
    /// <summary>
    /// 002's pipe server answering the RPC client of 007, as the Explorer extension calls it.
    /// </summary>
    public class RpcServerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "rpc-" + Guid.NewGuid().ToString("N"));
        readonly MappingDataGeneric drive = new MappingDataGeneric
        {
            lanlalorId = Guid.NewGuid(),
            driveLetter = "S",
            driveLabel = "Finance",
            primaryWebUrl = new Uri("https://contoso.sharepoint.com/sites/finance/shared documents"),
            successfullyMapped = true
        };

        public RpcServerTests()
        {
            new JSONActionHandler().Start();
            GeneralSettings.IsLicenced = true;
            GeneralSettings.IsBlocked = false;
            MappingDataList.AllMappings.Clear();
            MappingDataList.AllMappings.Add(drive);
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            MappingDataList.AllMappings.Clear();
            GeneralSettings.IsLicenced = GeneralSettings.IsBlocked = false;
            Directory.Delete(dir, true);
        }

        internal static JObject Ask(RequestType type, object body = null, int timeoutMs = 5000)
        {
            var request = new JSONRequest { RequestType = type, RequestBody = body == null ? null : JObject.FromObject(body) };
            return new JSONActionTrigger().TriggerRequest(request, timeoutMs).ResponseBody;
        }

        [Fact]
        public void IsMappedFindsADriveByItsAddressOrLetter()
        {
            var byUrl = Ask(RequestType.IsMapped, new RequestIsMapped { Path = "https://contoso.sharepoint.com/sites/finance/shared documents/plan.docx" }).ToObject<ResponseIsMapped>();
            var other = Ask(RequestType.IsMapped, new RequestIsMapped { DriveLetter = "Q" }).ToObject<ResponseIsMapped>();

            Assert.True(byUrl.IsMapped);
            Assert.Equal("S", byUrl.DriveLetter);
            Assert.Equal("Finance", byUrl.FriendlyName);
            Assert.False(other.IsMapped);
        }

        [Fact]
        public void GetDrivesLeavesOutTheMappedLetters()
        {
            var answer = Ask(RequestType.GetDrives).ToObject<ResponseGetDrives>();

            Assert.DoesNotContain("S", answer.AvailableDrives);
            Assert.Contains("T", answer.AvailableDrives);
        }

        [Fact]
        public void UnmapOfAnAddressNoDriveHoldsTouchesNoLetter()
        {
            var answer = Ask(RequestType.Unmap, new RequestUnMap { Path = "https://contoso.sharepoint.com/sites/hr" }).ToObject<ResponseUnMap>();

            Assert.False(answer.UnmapSuccessful);
            Assert.Null(answer.DriveLetter);
        }

        [Fact]
        public void MoveItemRefusesAMissingSource()
        {
            string source = Path.Combine(dir, "none.txt");
            var answer = Ask(RequestType.MoveItem, new RequestMoveItem { SourcePath = source, DestinationPath = source + "2" }).ToObject<ResponseMoveItem>();

            Assert.False(answer.MoveActioned);
        }

        [Fact]
        public void PreviewOfAnUnknownMappingFails()
        {
            var answer = Ask(RequestType.OpenPreviewFileInSPO, new RequestOpenPreviewInSPO { driveMappingId = Guid.NewGuid(), Path = "a.txt" }).ToObject<ResponseOpenPreviewInSPO>();

            Assert.False(answer.LoadedSuccessfully);
            Assert.Null(answer.PreviewUrl);
        }

        [Fact]
        public void MapAndUnmapAreRefusedWhileTheRunIsNotLicensed()
        {
            GeneralSettings.IsLicenced = false;
            var map = Ask(RequestType.Map, new RequestMap { DriveLetter = "T", Path = "https://contoso.sharepoint.com/sites/hr", FriendlyName = "HR" }).ToObject<ResponseMap>();
            GeneralSettings.IsLicenced = true;
            GeneralSettings.IsBlocked = true;
            var unmap = Ask(RequestType.Unmap, new RequestUnMap { Path = "S:" }).ToObject<ResponseUnMap>();

            Assert.False(map.MapSuccessful);
            Assert.Equal("You are not licensed.", map.Message);
            Assert.False(unmap.UnmapSuccessful);
            Assert.Equal("You are not licensed.", unmap.Message);
            Assert.True(drive.successfullyMapped);
        }
    }
}
