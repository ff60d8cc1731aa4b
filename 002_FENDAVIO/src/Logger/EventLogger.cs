using System.Diagnostics;
using LANLALOR.CDM.Models;

namespace Logger
{
    /// <summary>
    /// The program's logger. The loggers live in static fields that are created before the
    /// registry settings are read, so the verbose, file and event-log settings are taken from
    /// GeneralSettings at each entry; the writing itself is the Office helpers' EventLogger.
    /// wait marks an entry that is written only in verbose mode; details is the text logged with
    /// the event id.
    /// </summary>
    public class EventLogger : ILogger
    {
        private readonly LogSource source;

        public EventLogger(LogSource source)
        {
            this.source = source;
        }

        public void Entry(int EventID, EventLogEntryType lType = EventLogEntryType.Information, bool wait = false, string details = null)
        {
            new CDMOfficeComShared.Helpers.EventLogger((CDMOfficeComShared.Helpers.LogSource)source, GeneralSettings.Verbose,
                GeneralSettings.WriteLogToFile, GeneralSettings.WriteLogToEventLog).Entry(EventID, lType, wait, details);
        }
    }

    /// <summary>
    /// Event ids of the folder redirection and icon steps: 39xxx information, 30xxx errors, as
    /// the numeric ids elsewhere.
    /// </summary>
    public enum LogEventID
    {
        FolderRedir_Prep = 39801,
        FolderRedir_Refreshing = 39802,
        FolderRedir_Redirected = 39803,
        FolderRedir_RestorePopulate = 39804,
        IconHandler = 39805,
        FolderRedir_Failed = 30801,
        FolderRedir_RestoreFail = 30802,
        FolderRedir_RestorePopulateFail = 30803,
        ICONPATHNOTCREATED = 30804
    }

    /// <summary>
    /// Event ids of the drive label steps.
    /// </summary>
    public enum LogEvent
    {
        ChangeLabelHeader = 39811,
        ChangeLabelLoop = 39812,
        ChangeLabelNotFound = 30811
    }
}

namespace CdmLogger
{
    /// <summary>
    /// One shared logger for code that has none of its own.
    /// </summary>
    public static class Log
    {
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);

        public static void Entry(int EventID, EventLogEntryType lType, bool verboseonly, string additionallog = null)
        {
            log.Entry(EventID, lType, verboseonly, additionallog);
        }
    }
}
