/*
 * Provides distributed platform locks through RedLock.net, built on the shared cached Redis
 * connection that RedisConnectionHelper supplies.
 */
using mireza.Common;
using NLog;
using RedLockNet;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

namespace mireza.Migration.Core
{
    /// <summary>
    ///  used for distributed locking - this version uses redis
    /// </summary>
    /// <remarks>
    /// using RedLock.net
    /// </remarks>
    public class RedisLockManager : GlobalLockManager, IDisposable
    {
        private static readonly NLog.Logger Log = LogManager.GetLogger(nameof(RedisLockManager));

        private readonly RedLockNet.SERedis.RedLockFactory _redLockSeRedisFactory;

        public RedisLockManager(Configuration configuration)
        {
            // The connection comes from the "default" cache slot and is converted to the
            // RedLock.net multiplexer type. Disposing the factory does not dispose it through this
            // class.
            var redLockMultiplexers = new List<RedLockMultiplexer>
            {
                (RedLockMultiplexer)RedisConnectionHelper.GetCachedConnection(configuration, nameof(RedisLockManager))
            };

            _redLockSeRedisFactory = RedLockNet.SERedis.RedLockFactory.Create(redLockMultiplexers);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _redLockSeRedisFactory?.Dispose();
        }

        public override GlobalLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start, bool forceDistributedLock)
        {
            IRedLock redLockSeRedis = null;

            try
            {
                // CreateLock uses a 10-second lock expiry, waits up to 86400 seconds (one day) to
                // acquire, and retries every 2 seconds, so this call can block for a long time.
                redLockSeRedis = _redLockSeRedisFactory.CreateLock(lockTitle, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(86400), TimeSpan.FromSeconds(2));
                if (!redLockSeRedis.IsAcquired)
                {
                    // This throw is caught by the handler below, so a lock that is not acquired is
                    // also disposed, logged and wrapped in a second DistributedLockException.
                    throw new DistributedLockException(@"RedLock could not be acquired");
                }

                return new RedLockGlobalLock(redLockSeRedis, lockTitle, mutex);
            }
            catch (Exception e)
            {
                redLockSeRedis?.Dispose();

                Log.Error(e, "Establishment of lock {0} failed", lockTitle);

                throw new DistributedLockException("Establishment of lock failed on " + lockTitle, e);
            }
        }
    }
}
