using mireza.Migration.Core;
using System.Threading;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>A drive lock held only by the process-wide mutex of its title (no lock on the drive itself).</summary>
    public sealed class MutexLock : DriveLock
    {
        public MutexLock(string lockTitle, Mutex mutex) : base(lockTitle, mutex)
        {
        }
    }
}
