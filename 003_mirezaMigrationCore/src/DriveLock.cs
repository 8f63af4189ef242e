/*
 * Base for lock handles that own the named mutex taken by DriveLockManager. Dispose releases the
 * mutex and then disposes it, and the finally disposes it even if the release throws. The release
 * must run on the acquiring thread, since Mutex.ReleaseMutex throws on any other thread.
 */
using NLog;
using System;
using System.Threading;

namespace mireza.Migration.Core
{
    public abstract class DriveLock: IDisposable
    {
        private static readonly Logger _logger = LogManager.GetLogger("DriveLock");
        protected readonly String _originId;
        private readonly Mutex _mutex;

        protected DriveLock(String originId, Mutex mutex)
        {
            _originId = originId;
            _mutex = mutex;
        }

        public virtual void Dispose()
        {
            if (_mutex != null)
            {
                try
                {
                    _logger.Trace("Release DriveLock on OriginId: " + _originId);
                    _mutex.ReleaseMutex();
                }
                finally
                {
                    _mutex.Dispose();
                }
            }
        }
    }
}
