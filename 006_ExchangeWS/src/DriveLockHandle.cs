/// <summary>
/// Passes a drive name and mutex to the base drive lock and keeps its own static logger.
/// </summary>
internal sealed class DriveLockHandle : mireza.Migration.Core.DriveLock
{
    public DriveLockHandle(string threadName, string driveName, System.Threading.Mutex mutex) : base(driveName, mutex)
    {
    }

    private static NLog.Logger _logger = NLog.LogManager.GetLogger(StringTable.xp(1968619102));
}
