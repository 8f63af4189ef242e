/*
 * A drive lock built from a drive version and a mutex, both handed to the DriveLock base
 * constructor.
 */
using mireza.Migration.Core;

internal sealed class ExclusiveDriveLock : DriveLock
{
    public ExclusiveDriveLock(string userId, string driveVersion, System.Threading.Mutex mutex)
        : base(driveVersion, mutex)
    {
    }

    static NLog.Logger Log = NLog.LogManager.GetLogger(StringTable.Get(-1059240619));
}
