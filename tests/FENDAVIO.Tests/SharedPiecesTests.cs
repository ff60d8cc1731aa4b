using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using FENDAVIO.Extensions;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.SyncClientDetection;
using Logger;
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

    public class SyncClientStatusTests
    {
        [Fact]
        public void TheStatusIsReadBackFromItsTransmittedText()
        {
            var sent = new StatusDetailCollection
            {
                new SyncClientDetectionStatusDetail { StatusString = "UpToDate" },
                new SyncClientDetectionStatusDetail { StatusString = "Paused" }
            };
            var serializer = new DataContractSerializer(sent.GetType());
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            stream.Position = 0;

            var received = (StatusDetailCollection)serializer.ReadObject(stream);

            Assert.Equal(ServiceStatus.UpToDate, received[0].Status);
            // A text that names no status falls back to a full check.
            Assert.Equal(ServiceStatus.OnDemandOrUnknown, received[1].Status);
        }
    }

    public class StringExtensionsTests
    {
        [Fact]
        public void FolderNamesAndTooltipLabelsAreCleanedAndCut()
        {
            Assert.Equal("Sales  Q1 Q2 ", "Sales: Q1/Q2?".SanitiseForFolder());
            Assert.Equal("a b", "a\tb".SanitiseForFolder());
            Assert.Null(((string)null).SanitiseForFolder());
            Assert.Equal(63, new string('x', 70).TruncateLongString(63).Length);
            Assert.Equal("short", "short".TruncateLongString(63));
        }
    }

    public class EventLoggerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "fendavio-log-" + Guid.NewGuid().ToString("N"));
        readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);
        readonly bool writeLogToEventLog = GeneralSettings.WriteLogToEventLog;

        public EventLoggerTests()
        {
            Directory.CreateDirectory(dir);
            GeneralSettings.WriteLogToEventLog = false;
        }

        public void Dispose()
        {
            GeneralSettings.Verbose = false;
            GeneralSettings.WriteLogToFile = null;
            GeneralSettings.WriteLogToEventLog = writeLogToEventLog;
            Directory.Delete(dir, true);
        }

        string LogFile => Path.Combine(dir, "CDMLog-" + DateTime.Now.ToString("M_d_yyyy") + ".txt");

        [Fact]
        public void VerboseEntriesNeedVerboseLoggingReadAtEachEntry()
        {
            // The logger exists before the settings are read, as the program's static loggers do.
            GeneralSettings.WriteLogToFile = Path.Combine(dir, "CDMLog-%DATE%.txt");
            GeneralSettings.Verbose = false;
            log.Entry(39001, EventLogEntryType.Information, wait: true, details: "hidden");
            log.Entry(30001, EventLogEntryType.Error, details: "shown");
            GeneralSettings.Verbose = true;
            log.Entry(39002, EventLogEntryType.Information, true, "verbose");

            string text = File.ReadAllText(LogFile);
            Assert.DoesNotContain("hidden", text);
            Assert.Contains(",Error,30001,shown", text);
            Assert.Contains(",Information,39002,verbose", text);
        }

        [Fact]
        public void NoFileWhenFileLoggingIsOff()
        {
            GeneralSettings.Verbose = true;
            GeneralSettings.WriteLogToFile = "false";
            // A logger that took "false" for a path would write the file "false" here.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                log.Entry(30002, EventLogEntryType.Error, details: "x");
                CdmLogger.Log.Entry(30003, EventLogEntryType.Error, false, "y");
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.Empty(Directory.GetFiles(dir));
        }
    }

    public class TrayTests
    {
        [Fact]
        public void AStopWithARetryAfterASuccessfulRetryArmsTheRetryAgain()
        {
            // The mapping thread of the run that failed, which Stop aborts.
            MainWindow.mappingThread = new Thread(() => { });
            MainWindow.mappingThread.Start();
            MainWindow.mappingThread.Join();
            ProcessIcons.showBalloonTip = false;
            try
            {
                using (var tray = new ProcessIcons())
                {
                    var timerRetry = (System.Windows.Forms.Timer)typeof(ProcessIcons).GetField("timerRetry", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tray);
                    // A retry that succeeded stopped the timer before it started the new run.
                    timerRetry.Stop();
                    Error.retry = 60;

                    tray.Stop("Unable to reach the server", NotificationTypes.Error);

                    Assert.True(Error.canRetry);
                    Assert.Equal(60000, timerRetry.Interval);
                    Assert.True(timerRetry.Enabled);
                }
            }
            finally
            {
                Error.retry = 0;
                Error.canRetry = false;
                ProcessIcons.showErrorMsg = false;
                ProcessIcons.errorMsg = "";
                MainWindow.mappingThread = null;
            }
        }
    }
}
