using NLog;

namespace mireza.Common
{
    /// <summary>
    /// The rest of LoggerExtensions: the developer trace logger beside each logger.
    /// </summary>
    public static partial class LoggerExtensions
    {
        /// <summary>
        /// "Dev." + the logger's name, so developer traces can be routed and switched apart from the
        /// logger's own output.
        /// </summary>
        private static Logger GetLogger(Logger logger)
        {
            return LogManager.GetLogger("Dev." + logger.Name);
        }
    }
}
