using RedLockNet;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A global lock held in Redis (RedLock) across servers, with the local mutex of the lock;
    /// disposing releases the Redis lock first, then the mutex.
    /// </summary>
    public class RedLockGlobalLock : GlobalLock
    {
        private readonly IRedLock redLock;

        public RedLockGlobalLock(IRedLock redLock, string originId, Mutex mutex) : base(originId, mutex)
        {
            this.redLock = redLock ?? throw new ArgumentNullException(nameof(redLock));
        }

        public override void Dispose()
        {
            try
            {
                redLock.Dispose();
            }
            finally
            {
                base.Dispose();
            }
        }
    }

    /// <summary>A distributed (Redis) lock could not be taken.</summary>
    [Serializable]
    public class DistributedLockException : Exception
    {
        public DistributedLockException(string message) : base(message)
        {
        }

        public DistributedLockException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A value that the operation needs is missing (from a setting, a connection string ...).</summary>
    [Serializable]
    public class MissingDataException : Exception
    {
        public MissingDataException(string message) : base(message)
        {
        }
    }
}
