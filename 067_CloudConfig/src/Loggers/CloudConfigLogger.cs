/*
 * Sends each message to a named NLog logger and also to the Windows event log through EventLogger.
 * Debug, Trace and Info all land in the event log as Information entries.
 */
using System;
using CloudConfig.Common;
using NLog;

namespace CloudConfig.Loggers
{
    public class CloudConfigLogger
    {
        private readonly Logger _logger;

        public CloudConfigLogger(string logName)
        {
            _logger = LogManager.GetLogger(logName);
        }

        public void Debug(string message)
        {
            EventLogger.WriteInfo(message);
            _logger.Debug(message);
        }

        public void Trace(string message)
        {
            EventLogger.WriteInfo(message);
            _logger.Trace(message);
        }

        public void Info(string message)
        {
            EventLogger.WriteInfo(message);

            _logger.Info(message);
        }

        /// <summary>
        /// Without a message, only ex.Message reaches NLog. With a message, the exception object
        /// goes to NLog too. The event log gets ex.Message in both cases.
        /// </summary>
        public void Error(Exception ex, string message = null)
        {
			if (message == null)
			{
				_logger.Error(ex.Message);
			}
			else
			{
				_logger.Error(ex, message);
			}
            EventLogger.WriteError(ex.Message);
        }

        public void Warn(string message)
        {
            EventLogger.WriteWarn(message);
            _logger.Warn(message);
        }
    }
}
