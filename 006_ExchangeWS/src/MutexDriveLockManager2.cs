/*
 * Lock manager whose platform lock ignores the document, version and acquisition time, and wraps
 * the given mutex and fn in a SingleInstanceLock.
 */
using mireza.Migration.Core;
using System;
using System.Threading;

internal sealed class MutexDriveLockManager2 : mireza.Migration.Core.DriveLockManager
{
    public  MutexDriveLockManager2()
    {
    }

    public  override mireza.Migration.Core.DriveLock GetPlatformLock(InternalDocument document, string version, string fn, Mutex mutex, DateTime lockAquiredTime)
    {
        return new SingleInstanceLock(null, fn, mutex);
    }
}
