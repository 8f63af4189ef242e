/*
 * Hands out OneDrive drive locks as plain mutex locks, without any distributed locking.
 */
using mireza.Migration.Core;
using System;
using System.Threading;

namespace mireza.Migration.SharePoint.Common
{
    public class OneDriveLockManager : DriveLockManager
    {
        public OneDriveLockManager() : base()
        {

        }

        public override DriveLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start, bool forceDistributedLock)
        {
            // Only the title and the mutex passed in shape the lock; document, user, start time
            // and forceDistributedLock are ignored.
            return new MutexLock(lockTitle, mutex);
        }
    }
}
