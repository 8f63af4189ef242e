using System;
using NLog;

namespace mireza.Common
{
    public static partial class LoggerExtensions
    {
        public static void DevTrace(this Logger logger, string message)
        {
#if DEBUG
            Logger munged = GetLogger(logger);
            munged.Trace(message);
#endif
        }

        public static void DevTrace(this Logger logger, Exception exception, string message)
        {
#if DEBUG
            Logger munged = GetLogger(logger);
            munged.Trace(exception, message);
#endif
        }

        public static void DevTrace(this Logger logger, string message, params object[] args)
        {
#if DEBUG
            Logger munged = GetLogger(logger);
            munged.Trace(message, args);
#endif
        }

        public static void DevTrace(this Logger logger, Exception exception, string message, params object[] args)
        {
#if DEBUG
            Logger munged = GetLogger(logger);
            munged.Trace(exception, message, args);
#endif
        }
    }
}
