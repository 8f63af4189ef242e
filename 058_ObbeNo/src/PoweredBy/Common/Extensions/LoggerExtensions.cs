/*
 * Each helper writes one message to two places. The first is the NLog logger at the matching
 * level. The second is the Windows event log, under the source named by ConstantsEnum.EventLog,
 * with the matching entry type. Callers therefore get both file-style logging and an
 * administrator-visible event entry from a single call.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using NLog;

namespace PoweredBy.Common.Extensions
{
    public static class LoggerExtensions
    {
        public static void InfoToEventLog(this Logger logger, string message, params object[] args)
        {
            logger.Info(message, args);
            // The event-log copy is built with string.Format, so message must use positional
            // placeholders such as {0} that line up with args.
            EventLog.WriteEntry(ConstantsEnum.EventLog, string.Format(message, args),
                EventLogEntryType.Information);
        }

        public static void WarnToEventLog(this Logger logger, string message, params object[] args)
        {
            logger.Warn(message, args);
            EventLog.WriteEntry(ConstantsEnum.EventLog, string.Format(message, args), EventLogEntryType.Warning);
        }

        public static void ErrorToEventLog(this Logger logger, Exception exception, string message, params object[] args)
        {
            logger.Error(exception, message, args);
            // The error entry is the formatted message, then a line break, then
            // exception.ToString(). That string carries the type, text and stack trace, so the
            // event log keeps the full failure detail.
            var messageStringBuilder = new StringBuilder();
            messageStringBuilder.AppendFormat(message, args);
            messageStringBuilder.AppendLine();
            messageStringBuilder.AppendLine(exception.ToString());

            EventLog.WriteEntry(ConstantsEnum.EventLog, messageStringBuilder.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// This overload is for errors without an exception object, so the event-log text is only
        /// the formatted message.
        /// </summary>
        public static void ErrorToEventLog(this Logger logger, string message, params object[] args)
        {
            logger.Error(message, args);
            EventLog.WriteEntry(ConstantsEnum.EventLog, string.Format(message, args), EventLogEntryType.Error);
        }
    }
}
