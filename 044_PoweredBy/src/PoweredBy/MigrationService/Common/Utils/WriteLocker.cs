/*
 * Scoped write lock on a ReaderWriterLockSlim. The constructor blocks until it enters the write
 * lock and Dispose exits it, with debug logging of both steps when a message is given.
 */
using System;
using System.Threading;
using NLog;

namespace PoweredBy.MigrationService.Common.Utils
{
    public class WriteLocker : IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("WriteLocker");

        private readonly ReaderWriterLockSlim _locker;
        private readonly string _message;

        #region Public Constructors

        public WriteLocker(ReaderWriterLockSlim locker, string message = null)
        {
            // With a null lock nothing is stored, so the message is ignored and Dispose does
            // nothing.
            if (locker != null)
            {
                _locker = locker;

                _message = message;

                _locker.EnterWriteLock();

                // Logged only after the lock is acquired, so the entry line marks the moment of
                // entry, not the start of the wait.
                if (_message != null)
                {
                    Logger.Debug("Entered write lock | {0}", _message);
                }
            }
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Must be called once, on the thread that entered the write lock.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_locker != null)
            {
                // The exit line is written while the lock is still held, and the lock is released
                // regardless of the disposing flag.
                if (_message != null)
                {
                    Logger.Debug("Exited write lock | {0}", _message);
                }

                _locker.ExitWriteLock();
            }
        }

        #endregion Public Methods
    }
}
