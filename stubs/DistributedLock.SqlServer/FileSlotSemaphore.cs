// Stand-in for DistributedLock.SqlServer (Medallion.Threading.SqlServer) and DistributedLock.WaitHandles
// (Medallion.Threading.WaitHandles): a semaphore of maxCount slots, each slot a lock file in a folder on this
// machine (env DISTRIBUTEDLOCK_STANDIN_ROOT, else the temp folder), held open with FileShare.None while taken,
// so processes on this machine share the slots.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Medallion.Threading.StandIn
{
    public sealed class FileSlotSemaphore : IDistributedSemaphore
    {
        private readonly string folder;

        public FileSlotSemaphore(string name, int maxCount)
        {
            if (maxCount < 1) throw new ArgumentOutOfRangeException(nameof(maxCount));
            Name = name ?? throw new ArgumentNullException(nameof(name));
            MaxCount = maxCount;
            string root = Environment.GetEnvironmentVariable("DISTRIBUTEDLOCK_STANDIN_ROOT");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "distributedlock-standin");
            string safe = name;
            foreach (var c in Path.GetInvalidFileNameChars()) safe = safe.Replace(c, '_');
            folder = Path.Combine(root, safe);
            Directory.CreateDirectory(folder);
        }

        public string Name { get; }
        public int MaxCount { get; }

        private IDistributedSynchronizationHandle TryTake()
        {
            for (int i = 0; i < MaxCount; i++)
            {
                try
                {
                    var stream = new FileStream(Path.Combine(folder, i + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    return new Handle(stream);
                }
                catch (IOException)
                {
                    // slot taken by someone else
                }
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
                Thread.Sleep(50);
            }
        }

        public IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default, CancellationToken cancellationToken = default)
            => Take(timeout, cancellationToken);

        public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => Take(timeout, cancellationToken) ?? throw new TimeoutException("Timed out waiting for semaphore " + Name);

        public ValueTask<IDistributedSynchronizationHandle> TryAcquireAsync(TimeSpan timeout = default, CancellationToken cancellationToken = default)
            => new ValueTask<IDistributedSynchronizationHandle>(Task.Run(() => Take(timeout, cancellationToken), cancellationToken));

        public ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => new ValueTask<IDistributedSynchronizationHandle>(Task.Run(() => Acquire(timeout, cancellationToken), cancellationToken));

        private sealed class Handle : IDistributedSynchronizationHandle
        {
            private FileStream stream;
            private readonly CancellationTokenSource lost = new CancellationTokenSource();

            public Handle(FileStream stream) { this.stream = stream; }

            public CancellationToken HandleLostToken => lost.Token;

            public void Dispose()
            {
                Interlocked.Exchange(ref stream, null)?.Dispose();
            }

            public ValueTask DisposeAsync()
            {
                Dispose();
                return default;
            }
        }
    }
}

namespace Medallion.Threading.SqlServer
{
    using Medallion.Threading.StandIn;

    /// <summary>Options of the SQL Server semaphore; the stand-in keeps them but needs no connection.</summary>
    public sealed class SqlConnectionOptionsBuilder
    {
        public TimeSpan KeepaliveCadenceValue { get; private set; }
        public SqlConnectionOptionsBuilder KeepaliveCadence(TimeSpan keepaliveCadence) { KeepaliveCadenceValue = keepaliveCadence; return this; }
        public SqlConnectionOptionsBuilder UseMultiplexing(bool useMultiplexing = true) => this;
        public SqlConnectionOptionsBuilder UseTransaction(bool useTransaction = true) => this;
    }

    public sealed class SqlDistributedSemaphore : IDistributedSemaphore
    {
        private readonly FileSlotSemaphore inner;

        public SqlDistributedSemaphore(string name, int maxCount, string connectionString, Action<SqlConnectionOptionsBuilder> options = null)
        {
            var builder = new SqlConnectionOptionsBuilder();
            options?.Invoke(builder);
            ConnectionString = connectionString;
            inner = new FileSlotSemaphore("sql_" + name, maxCount);
        }

        public string ConnectionString { get; }
        public string Name => inner.Name;
        public int MaxCount => inner.MaxCount;
        public IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default, System.Threading.CancellationToken cancellationToken = default) => inner.TryAcquire(timeout, cancellationToken);
        public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, System.Threading.CancellationToken cancellationToken = default) => inner.Acquire(timeout, cancellationToken);
        public System.Threading.Tasks.ValueTask<IDistributedSynchronizationHandle> TryAcquireAsync(TimeSpan timeout = default, System.Threading.CancellationToken cancellationToken = default) => inner.TryAcquireAsync(timeout, cancellationToken);
        public System.Threading.Tasks.ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, System.Threading.CancellationToken cancellationToken = default) => inner.AcquireAsync(timeout, cancellationToken);
    }
}

namespace Medallion.Threading.WaitHandles
{
    using Medallion.Threading.StandIn;

    public sealed class WaitHandleDistributedSemaphore : IDistributedSemaphore
    {
        private readonly FileSlotSemaphore inner;

        public WaitHandleDistributedSemaphore(string name, int maxCount, TimeSpan? abandonmentCheckCadence = null, bool exactName = false)
        {
            inner = new FileSlotSemaphore("wh_" + name, maxCount);
        }

        public string Name => inner.Name;
        public int MaxCount => inner.MaxCount;
        public IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default, System.Threading.CancellationToken cancellationToken = default) => inner.TryAcquire(timeout, cancellationToken);
        public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, System.Threading.CancellationToken cancellationToken = default) => inner.Acquire(timeout, cancellationToken);
        public System.Threading.Tasks.ValueTask<IDistributedSynchronizationHandle> TryAcquireAsync(TimeSpan timeout = default, System.Threading.CancellationToken cancellationToken = default) => inner.TryAcquireAsync(timeout, cancellationToken);
        public System.Threading.Tasks.ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, System.Threading.CancellationToken cancellationToken = default) => inner.AcquireAsync(timeout, cancellationToken);
    }
}
