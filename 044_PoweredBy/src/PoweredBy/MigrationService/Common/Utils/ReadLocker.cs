/*
 * Holds a read lock on a ReaderWriterLockSlim for the scope of a using block: the constructor
 * enters the lock and Dispose exits it.
 */
using System;
using System.Threading;

namespace PoweredBy.MigrationService.Common.Utils
{
    public class ReadLocker : IDisposable
    {
        #region Public Constructors

        public ReadLocker(ReaderWriterLockSlim locker)
        {
            // With a null lock, both the constructor and Dispose do nothing.
            if (locker != null)
            {
                Locker = locker;
                Locker.EnterReadLock();
            }
        }

        #endregion Public Constructors

        #region Private Properties

        private ReaderWriterLockSlim Locker { get; set; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Must run once, on the thread that entered the lock, because ReaderWriterLockSlim ties
        /// read locks to the entering thread.
        /// </summary>
        public void Dispose()
        {
            if (Locker != null)
            {
                Locker.ExitReadLock();
            }
        }

        #endregion Public Methods
    }
}
