/*
 * Writes log entries to a dated text file, to the Windows Application event log, or both, as
 * chosen by the settings passed to EventLogger's constructor. Entries flagged verbose-only are
 * kept only when verbose mode is on. Each destination's failures are swallowed, so logging never
 * throws to callers.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CDMOfficeComShared.Helpers
{
	public interface ILogger
	{
		void Entry(int EventID, EventLogEntryType lType, bool verboseonly, string additionallog = null);
	}
	public class EventLogger : ILogger
	{
		public string sSource;
		public static string sLog = "Application";
		public EventLogger(LogSource LSource, bool verboseSetting, string writeLogToFile, bool writeToEventLog)
		{
			if(LSource == LogSource.CloudDriveMapper)
			{
				sSource = "Cloud Drive Mapper";
			}
			VerboseSetting = verboseSetting;
			WriteLogToFile = writeLogToFile;
			WriteToEventLog = writeToEventLog;
		}

		/// <summary>
		/// Log Entry in Event Log
		/// </summary>
		/// <param name="EventID">Event ID of the entry.</param>
		/// <param name="lType">If the Event is information, warning, error ..etc.</param>
		/// <param name="verboseonly">if true that means the log can be ignored if we are not logging in the verbose mode</param>
		public void Entry(int EventID, EventLogEntryType lType, bool verboseonly, string additionallog = null)
		{
			// Non-verbose entries are always written; verbose-only ones need VerboseSetting true.
			if (verboseonly == false || (verboseonly && VerboseSetting))
			{
				string logentry = null;
				if (additionallog != null)
				{
					logentry = additionallog ?? "";
				}
				// An empty path or the exact text "false" turns file logging off.
				if (!String.IsNullOrEmpty(WriteLogToFile) && WriteLogToFile != "false")
				{
					try
					{
						// %DATE% becomes the local date as month_day_year without leading zeros,
						// so each day gets its own file; the timestamp inside each line is UTC.
						string filelogDate = WriteLogToFile.Replace("%DATE%", DateTime.Now.ToString("M_d_yyyy"));
						string filelog = String.Format("{0},{1},{2},{3} \r\n", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"), lType, EventID, logentry);
						try
						{
							StreamWriter sw = new StreamWriter(filelogDate, true);
							sw.WriteLine(filelog);
							sw.Close();
						}
						catch (Exception) { }
					}
					catch (Exception) { }
				}
				if (WriteToEventLog)
				{
					try
					{
						using (EventLog eventLog = new EventLog(sLog))
						{
							
							// sSource is set only for LogSource.CloudDriveMapper; for other
							// sources it stays null.
							eventLog.Source = sSource;
							eventLog.WriteEntry(logentry, lType, EventID);
						}
					}
					catch (Exception) { }
				}
			}
		}
		private bool VerboseSetting { get; set; }
		private string WriteLogToFile { get; set; }
		private bool WriteToEventLog { get; set; }
	}
	public enum LogSource
	{
		CloudDriveMapper = 0,
		MSPowerPoint,
		Plugin,
		Excel,
	}
}
