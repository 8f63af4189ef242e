/*
 * Runs an action between a start and a completion log entry, at Trace level or at a given level.
 * The completion entry is written in a finally block, so it is logged after a failure too.
 */
using System;
using NLog;

namespace PoweredBy.MigrationInterface;

public abstract class BaseNServiceBusHandle
{
    protected BaseNServiceBusHandle()
    {
    }

    protected void Handle(Logger logger, Action action, string startInfo, string completedInfo)
    {
        try
        {
            logger.Trace(startInfo);
            action();
        }
        catch (Exception e)
        {                
            // The exception is always logged at Warn, whatever level was passed, then rethrown
            // with a bare throw that keeps the original stack trace.
            logger.Warn(e, "Processor => Exception on method {0}", startInfo);
            throw;
        }
        finally
        {
            logger.Trace(completedInfo);
        }

    }
    protected void Handle(Logger logger, LogLevel level, Action action, string startInfo, string completedInfo)
    {
        try
        {
            logger.Log(level, startInfo);
            action();
        }
        catch (Exception e)
        {                
            logger.Warn(e, "Processor => Exception on method {0}", startInfo);
            throw;
        }
        finally
        {
            logger.Log(level, completedInfo);
        }

    }
}
