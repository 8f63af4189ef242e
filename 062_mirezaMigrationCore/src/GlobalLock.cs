/*
 * Holds a mutex the caller already owns; Dispose logs, releases it, then disposes it even if the
 * release throws.
 */
using System.Threading;
using NLog;

namespace mireza.Migration.Core
{
  public class GlobalLock : System.IDisposable
  {
    protected readonly string OriginId;
    private readonly Mutex _mutex;
    private static readonly Logger Logger = LogManager.GetLogger("GlobalLocks");

    public GlobalLock(string originId, Mutex mutex)
    {
      OriginId = originId;
      this._mutex = mutex;
    }


    public virtual void Dispose()
    {
      if (_mutex != null)
      {
        try
        {
          Logger.Trace("Released Mutex: {0}", OriginId);
          // ReleaseMutex only succeeds on the thread that acquired the mutex, so dispose on that
          // thread.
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
