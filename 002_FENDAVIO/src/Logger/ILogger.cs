/*
 * Defines one logging entry point taking event ID, entry type and verbosity.
 */
using System.Diagnostics;

namespace Logger
{
    public interface ILogger
    {
        void Entry(int EventID, EventLogEntryType lType, bool verboseonly, string additionallog = null);
    }
}
