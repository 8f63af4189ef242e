using System;
using System.Threading;

using NLog;

namespace mireza.Migration.Core;

/// <summary>
/// Describes a target platform lock on a specific Document within a Migration Pair.
/// </summary>
public abstract class DriveLock : IDisposable
{
    private static readonly Logger _logger = LogManager.GetLogger(InfoTexts.CLASS_DRIVE_LOCK);

    /// <summary>
    /// Id of the target origin, being locked.
    /// </summary>
    protected readonly string OriginId;
    private readonly Mutex _metadataLock;

    /// <param name="originId">Id of the target origin, being locked</param>
    /// <param name="mutex">an  aquired lock object</param>
    protected DriveLock(string originId, Mutex mutex)
    {
        this.OriginId = originId;
        this._metadataLock = mutex;
    }

    /// <inheritdoc/>
    public virtual void Dispose()
    {
        // A null mutex is allowed and makes Dispose do nothing beyond the override.
        if (this._metadataLock != null)
        {
            try
            {
                _logger.Trace(SolutionTexts.SYS_LOCK_RELEASING, this.OriginId);
                // Releasing the mutex throws if the calling thread does not own it, so Dispose
                // must run on the thread that acquired the lock; the finally still disposes the
                // handle when it throws.
                this._metadataLock.ReleaseMutex();
            }
            finally
            {
                this._metadataLock.Dispose();
            }
        }
    }
}
