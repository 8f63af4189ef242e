using mireza.Migration.Core;
using System;
using System.Threading;

/// <summary>
/// Manages locking logic for drive operations
/// </summary>
internal sealed class PlatformDriveLockManager : DriveLockManager
{
    // We use NLog for our general / exception logging, see http://nlog-project.org/ for documentation
    private static NLog.Logger _logger = NLog.LogManager.GetLogger("DropboxLockManager");

    /// <summary>
    /// Get application specific lock
    /// </summary>
    public override DriveLock GetPlatformLock(InternalDocument document, string authUser, string impersonatedUser, Mutex mutex, DateTime impersonatedExpiryTime, bool forceDistributedLock)
    {
        // Ignores the document, the auth user and the expiry time. The lock is exclusive, keyed on
        // the impersonated user, and uses the mutex passed in.
        return new ExclusiveDriveLock(null, impersonatedUser, mutex);
    }
}
