using System;
using log4net;
using log4net.Core;
using log4net.Repository;

namespace Torletra.MailMigration.Log
{
    /// <summary>
    /// A log4net logger that writes nothing: every level reports disabled. Used where no logger
    /// could be had from LogManager.
    /// </summary>
    public class NullLogger : LogImpl
    {
        public NullLogger() : base(new DisabledLogger(LogManager.GetRepository(typeof(NullLogger).Assembly)))
        {
        }

        private sealed class DisabledLogger : ILogger
        {
            internal DisabledLogger(ILoggerRepository repository)
            {
                Repository = repository;
            }

            public string Name => nameof(NullLogger);

            public ILoggerRepository Repository { get; }

            public bool IsEnabledFor(Level level) => false;

            public void Log(Type callerStackBoundaryDeclaringType, Level level, object message, Exception exception)
            {
            }

            public void Log(LoggingEvent logEvent)
            {
            }
        }
    }
}
