using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENDAVIO.Tests
{
    public class FlagsHelperTests
    {
        [Fact]
        public void MasterSettingsAreReadSetAndClearedBitByBit()
        {
            var master = MasterSettings.NoIWAAuth | MasterSettings.AllowCustomDrive;
            Assert.True(MasterSettings.AllowCustomDrive.IsSet(master));
            Assert.False(MasterSettings.VerboseLogging.IsSet(master));
            // Any shared bit counts, as the notification mask is read.
            Assert.True((MasterSettings.VerboseLogging | MasterSettings.NoIWAAuth).IsSet(master));

            FlagsHelper.Set(MasterSettings.VerboseLogging, ref master);
            FlagsHelper.Unset(MasterSettings.NoIWAAuth, ref master);
            Assert.Equal(MasterSettings.VerboseLogging | MasterSettings.AllowCustomDrive, master);
        }
    }
}
