using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Takes a lock on a document (or a given lock id) across threads and, where configured, servers.
    /// </summary>
    public interface IGlobalLockManager
    {
        GlobalLock AquireLock(InternalDocument document, string userEmail, MigrationPlatformExport platformExport,
            string providedLockId = null, bool forceDistributedLock = false);
    }
}
