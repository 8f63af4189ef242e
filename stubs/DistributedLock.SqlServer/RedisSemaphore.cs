// Stand-in for DistributedLock.Redis (Medallion.Threading.Redis): a semaphore of maxCount slots kept in Redis,
// each slot a key "<key>:slot:<n>" taken with SET NX and a lease that the holder renews until it lets go.
using System;
using System.Threading;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace Medallion.Threading.Redis
{
    public sealed class RedisDistributedSemaphore : IDistributedSemaphore
    {
        private static readonly TimeSpan Lease = TimeSpan.FromSeconds(30);
        private readonly IDatabase database;

        public RedisDistributedSemaphore(RedisKey key, int maxCount, IDatabase database)
        {
            if (maxCount < 1) throw new ArgumentOutOfRangeException(nameof(maxCount));
            Key = key;
            MaxCount = maxCount;
            this.database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public RedisKey Key { get; }
        public string Name => Key.ToString();
        public int MaxCount { get; }

        private IDistributedSynchronizationHandle TryTake()
        {
            string token = Guid.NewGuid().ToString("N");
            for (int i = 0; i < MaxCount; i++)
            {
                string slot = Key + ":slot:" + i;
                if (database.StringSet(slot, token, Lease, When.NotExists))
                    return new Handle(database, slot, token);
            }
            return null;
        }

        private IDistributedSynchronizationHandle Take(TimeSpan? timeout, CancellationToken cancellationToken)
        {
            var deadline = timeout.HasValue && timeout.Value >= TimeSpan.Zero ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
            while (true)
            {
                var handle = TryTake();
                if (handle != null) return handle;
                if (DateTime.UtcNow >= deadline) return null;
                cancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(100);
            }
        }

        public IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default, CancellationToken cancellationToken = default) => Take(timeout, cancellationToken);

        public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => Take(timeout, cancellationToken) ?? throw new TimeoutException("Timed out waiting for semaphore " + Name);

        public ValueTask<IDistributedSynchronizationHandle> TryAcquireAsync(TimeSpan timeout = default, CancellationToken cancellationToken = default)
            => new ValueTask<IDistributedSynchronizationHandle>(Task.Run(() => Take(timeout, cancellationToken), cancellationToken));

        public ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => new ValueTask<IDistributedSynchronizationHandle>(Task.Run(() => Acquire(timeout, cancellationToken), cancellationToken));

        private sealed class Handle : IDistributedSynchronizationHandle
        {
            private readonly IDatabase database;
            private readonly string slot;
            private readonly string token;
            private readonly Timer renew;
            private readonly CancellationTokenSource lost = new CancellationTokenSource();
            private int disposed;

            public Handle(IDatabase database, string slot, string token)
            {
                this.database = database;
                this.slot = slot;
                this.token = token;
                renew = new Timer(_ => Renew(), null, TimeSpan.FromTicks(Lease.Ticks / 3), TimeSpan.FromTicks(Lease.Ticks / 3));
            }

            private void Renew()
            {
                try
                {
                    if (database.StringGet(slot) == token) database.KeyExpire(slot, Lease);
                    else lost.Cancel();
                }
                catch (RedisException)
                {
                    lost.Cancel();
                }
            }

            public CancellationToken HandleLostToken => lost.Token;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref disposed, 1) == 1) return;
                renew.Dispose();
                if (database.StringGet(slot) == token) database.KeyDelete(slot);
            }

            public ValueTask DisposeAsync()
            {
                Dispose();
                return default;
            }
        }
    }
}
