using NLog;

namespace mireza.Common
{
    /// <summary>
    /// The NLog level of a debug level.
    /// </summary>
    public static class LogLevelMapper
    {
        /// <summary>
        /// Off, Error, Warn, Info, Debug and Trace for the levels of those names; any other value
        /// gives Info.
        /// </summary>
        public static LogLevel GetMappedNLogLogLevelOrDefault(DebugLevel level)
        {
            switch (level)
            {
                case DebugLevel.Off: return LogLevel.Off;
                case DebugLevel.Error: return LogLevel.Error;
                case DebugLevel.Warning: return LogLevel.Warn;
                case DebugLevel.Information: return LogLevel.Info;
                case DebugLevel.Debug: return LogLevel.Debug;
                case DebugLevel.Trace: return LogLevel.Trace;
                default: return LogLevel.Info;
            }
        }
    }
}
