/*
 * Writes each message to two places: the NLog logger, then the Windows event log under one fixed
 * source name, so both hold the same text. The Info, Warn and Error variants differ only in the
 * NLog level and the event entry type they use.
 */
using System.Diagnostics;
using System.Text;

using NLog;

namespace PoweredBy.Domain.Extensions;

public static class LoggerExtensions
{
    public static void InfoToEventLog(this Logger logger, string message, params object[] args)
    {
        logger.Info(message, args);
        EventLog.WriteEntry("MelveVia.Migrate", string.Format(message, args), EventLogEntryType.Information);
    }

    public static void WarnToEventLog(this Logger logger, string message, params object[] args)
    {
        logger.Warn(message, args);
        EventLog.WriteEntry("MelveVia.Migrate", string.Format(message, args), EventLogEntryType.Warning);
    }

    public static void ErrorToEventLog(this Logger logger, Exception exception, string message, params object[] args)
    {
        logger.Error(exception, message, args);

        // The event log entry puts the formatted message first, then a line break, then the
        // exception's full ToString output with its stack trace.
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat(message, args);
        sb.AppendLine();
        sb.AppendLine(exception.ToString());

        EventLog.WriteEntry("MelveVia.Migrate", sb.ToString(), EventLogEntryType.Error);
    }

    public static void ErrorToEventLog(this Logger logger, string message, params object[] args)
    {
        logger.Error(message, args);
        EventLog.WriteEntry("MelveVia.Migrate", string.Format(message, args), EventLogEntryType.Error);
    }
}
