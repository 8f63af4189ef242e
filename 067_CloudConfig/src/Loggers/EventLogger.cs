/*
 * Static helpers write entries of three severities to the Windows event log under one fixed source
 * name. A write failure is logged to NLog instead of being thrown.
 */
using System.Diagnostics;
using NLog;

namespace CloudConfig.Loggers
{
    public static class EventLogger
    {
        private static readonly Logger _logger = LogManager.GetLogger("EventLogger");
        private const string EVENT_LOG_SOURCE = "OutlookConfig";

        public static void WriteWarn(string message)
        {
            Write(message, EventLogEntryType.Warning);
        }

        public static void WriteError(string message)
        {
            Write(message, EventLogEntryType.Error);
        }

        public static void WriteInfo(string message)
        {
            Write(message, EventLogEntryType.Information);
        }

        private static void Write(string message, EventLogEntryType entryType)
        {
            try
            {
                // A failed write is only recorded in NLog, so event-log problems never reach the
                // callers of WriteWarn, WriteError or WriteInfo.
                EventLog.WriteEntry(EVENT_LOG_SOURCE, message, entryType);
            }
            catch (System.Exception e)
            {
                _logger.Error(e, "Can't write message into event-log");
            }
        }
    }
}
