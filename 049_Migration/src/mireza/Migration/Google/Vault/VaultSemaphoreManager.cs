/*
 * Limits how many Vault matter and export requests run at once, using a distributed semaphore from
 * SQL Server, Redis or named wait handles chosen by subclass, or no semaphore at all.
 * GetSemaphoreLocks takes a slot, export create and delete from the export semaphore and all other
 * request types from the matter semaphore. It wraps the handle in a 62-second timer and returns
 * the timer id. The caller passes that id to StartTimer, and when the timer elapses the slot is
 * released. A manual reset event is reset when a timer starts and set when the last timer is
 * removed, which lets WaitOnTimersCompleting block until held slots are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using Medallion.Threading.Redis;
using Medallion.Threading.SqlServer;
using Medallion.Threading.WaitHandles;
using NLog;
using StackExchange.Redis;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Manager for semaphore locks and timer usage.
    /// </summary>
    public abstract class VaultSemaphoreManagerBase : IVaultSemaphoreManager
    {
        protected static readonly Logger Logger = LogManager.GetLogger(nameof(VaultSemaphoreManagerBase));

        /// <summary>
        /// Holds the timers created by AddTimers until RunOnTimerElapsed removes them. This runs on
        /// the timer's own callback thread.
        /// </summary>
        private readonly List<VaultSemaphoreTimer> _semaphoreLockTimers = new List<VaultSemaphoreTimer>();

        /// <summary>
        /// Set by the subclass constructors and left null in the None manager; they are only used
        /// when _usingSplitSemaphore is true.
        /// </summary>
        protected Medallion.Threading.IDistributedSemaphore _semaphoreMatter;
        protected Medallion.Threading.IDistributedSemaphore _semaphoreExport;

        /// <summary>
        /// Only created when a datastore method is configured. It starts set, so a wait before any
        /// timer starts returns at once.
        /// </summary>
        private readonly ManualResetEventSlim _resetEvent;
        private readonly bool _usingSplitSemaphore;

        protected VaultSemaphoreManagerBase(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            // True for every method except None. With None no slot is acquired, no timer is made,
            // and StartTimer and WaitOnTimersCompleting do nothing.
            _usingSplitSemaphore = configuration.GoogleVaultSemaphoreDatastoreMethod != Core.Enums.GoogleVaultSemaphoreDatastoreMethod.None;
            if (_usingSplitSemaphore)
            {
                _resetEvent = new ManualResetEventSlim(true);
            }
        }


        ///<inheritdoc/>
        public List<string> GetSemaphoreLocks(VaultRequestType requestType)
        {
            var semaphoreLocks = new List<Medallion.Threading.IDistributedSynchronizationHandle>();
            // Acquire blocks until the chosen semaphore has a free slot, so this call can wait
            // while other processes hold every slot.
            if (requestType == VaultRequestType.CreateExport || requestType == VaultRequestType.DeleteExport)
            {
                if (_usingSplitSemaphore)
                {
                    //Export requests gets #_semaphoreExport
                    semaphoreLocks.Add(_semaphoreExport.Acquire());
                }
            }
            else
            {
                if (_usingSplitSemaphore)
                {
                    //Matter requests gets #_semaphoreMatter
                    semaphoreLocks.Add(_semaphoreMatter.Acquire());
                }
            }

            // There is at most one handle, so the result has one timer id, or none when the
            // datastore method is None.
            var tmerIds = AddTimers(semaphoreLocks, requestType);
            return tmerIds;
        }

        ///<inheritdoc/>
        public void StartTimer(string timerId)
        {
            ThrowIf.Argument.IsNull(timerId, nameof(timerId));

            if (_usingSplitSemaphore)
            {
                // Throws if no timer with that id is in the list, for example an id this manager
                // never issued.
                var timer = GetTimer(timerId);
                if (timer == null)
                {
                    Logger.Error("StartTimer could not find timer with id. #{id}", timerId);
                    throw new GoogleVaultExportException("StartTimer could not find timer for current request.");
                }

                // Start first runs RunOnTimerStart, which resets the event, and then counts down
                // 62 seconds before the lock is released.
                timer.Start();
                Logger.Trace("** Starting Timer for {requestType}.", timer.RequestType);
            }
        }

        ///<inheritdoc/>
        public void WaitOnTimersCompleting(int timeout = 62000)
        {
            if (_usingSplitSemaphore)
            {
                // Waits at most timeout milliseconds, by default the same 62 s as the timer
                // interval. The event is then disposed whether or not it was set.
                _resetEvent?.Wait(timeout);
                _resetEvent?.Dispose();
            }
        }

        /// <summary>
        /// Returns timer that matches given <paramref name="timerId"/>.
        /// </summary>
        /// <param name="timerId">Timer to return.</param>
        /// <returns>Timer for given <paramref name="timerId"/>.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="timerId"/> is null.</exception>
        public VaultSemaphoreTimer GetTimer(string timerId)
        {
            ThrowIf.Argument.IsNull(timerId, nameof(timerId));
            // Returns null when no timer matches; ids are compared ordinally.
            return _semaphoreLockTimers.Find(id => id.TimerId.Equals(timerId));
        }

        private List<string> AddTimers(List<Medallion.Threading.IDistributedSynchronizationHandle> semaphoreLocks, VaultRequestType requestType)
        {
            var timerIds = new List<string>();
            foreach (var item in semaphoreLocks)
            {
                // Each acquired slot stays held for 62 seconds after its timer is started, not for
                // the length of the request.
                const double _sixtyTwoSeconds = 62000d;
                var timer = new VaultSemaphoreTimer(_sixtyTwoSeconds, item, requestType
                    , new Action<object, System.Timers.ElapsedEventArgs>(RunOnTimerElapsed)
                    , new Action(RunOnTimerStart));
                _semaphoreLockTimers.Add(timer);
                timerIds.Add(timer.TimerId);
            }
            return timerIds;
        }

        /// <summary>
        /// Runs once per timer, because AutoReset is false. The lock is released first so the slot
        /// returns to the semaphore, then the timer is stopped, disposed and removed.
        /// </summary>
        private void RunOnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!(sender is VaultSemaphoreTimer senderTimer))
            {
                Logger.Error("#RunOnTimerElapsed was triggered but not from VaultSemaphoreTimer type.");
                return;
            }
            Logger.Trace("** Releasing Timer;  Completed {requestType}.", senderTimer.RequestType);

            senderTimer.ReleaseLock();
            senderTimer.Stop();
            senderTimer.Dispose();
            _semaphoreLockTimers.Remove(senderTimer);

            // The event is set only when the list is empty. With two started timers, the first to
            // elapse leaves the event reset. A timer that was handed out but never started also
            // keeps the list non-empty.
            if (!CollectionHelpers.HasListElements(_semaphoreLockTimers))
            {
                _resetEvent?.Set();
            }
        }

        private void RunOnTimerStart()
        {
            _resetEvent?.Reset();
        }
    }

    /// <summary>
    /// Manager for semaphore locks and timer usage.
    /// </summary>
    public class VaultSemaphoreManagerNone : VaultSemaphoreManagerBase
    {
        public VaultSemaphoreManagerNone(Configuration configuration)
            : base(configuration)
        {
        }
    }

    /// <summary>
    /// Manager for semaphore locks and timer usage.
    /// </summary>
    public class VaultSemaphoreManagerSQL : VaultSemaphoreManagerBase
    {
        public VaultSemaphoreManagerSQL(Configuration configuration)
            : base(configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            CreateSemaphoreFactory(configuration);
        }

        private void CreateSemaphoreFactory(Configuration configuration)
        {
            // SHA1() of the service account email is appended to each semaphore name, so processes
            // with the same service account share the same two semaphores.
            var base64AccountEmail = configuration.ExportGoogleServiceAccountEmail.SHA1();
            // The connection string is copied with TrustServerCertificate set, so the SQL client
            // accepts the server's certificate without validating its chain.
            var fixedConnectionString = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(configuration.SqlConnectionString)
            {
                TrustServerCertificate = true
            }.ConnectionString;

            // The matter semaphore allows 60 holders at once, and the export limit comes from
            // configuration. An infinite keepalive cadence turns off keepalive queries on held
            // connections.
            _semaphoreMatter = new SqlDistributedSemaphore(name: "MIGRATION_MATTER_SEMAPHORE_" + base64AccountEmail
                , maxCount: 60, connectionString: fixedConnectionString
                , options => options.KeepaliveCadence(Timeout.InfiniteTimeSpan));

            _semaphoreExport = new SqlDistributedSemaphore(name: "MIGRATION_EXPORT_SEMAPHORE_" + base64AccountEmail
                , maxCount: configuration.GoogleVaultExportConcurrentExportLimit, connectionString: fixedConnectionString
                , options => options.KeepaliveCadence(Timeout.InfiniteTimeSpan));
        }
    }

    /// <summary>
    /// Manager for semaphore locks and timer usage.
    /// </summary>
    public class VaultSemaphoreManagerRedis : VaultSemaphoreManagerBase
    {

        public VaultSemaphoreManagerRedis(Configuration configuration)
            : base(configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            CreateSemaphoreFactory(configuration);
        }

        private void CreateSemaphoreFactory(Configuration configuration)
        {
            var base64AccountEmail = configuration.ExportGoogleServiceAccountEmail.SHA1();
            // Both semaphores use the default database of a cached connection keyed by the
            // configuration and the same name suffix.
            var multiplexer = RedisConnectionHelper.GetCachedConnection(configuration, base64AccountEmail);

            _semaphoreMatter = new RedisDistributedSemaphore(key: $"MIGRATION_MATTER_SEMAPHORE_{base64AccountEmail}"
                , maxCount: 60, database: multiplexer.GetDatabase());

            _semaphoreExport = new RedisDistributedSemaphore(key: $"MIGRATION_EXPORT_SEMAPHORE_{base64AccountEmail}"
                , maxCount: configuration.GoogleVaultExportConcurrentExportLimit, database: multiplexer.GetDatabase());
        }
    }

    /// <summary>
    /// Manager for semaphore locks and timer usage.
    /// </summary>
    public class VaultSemaphoreManagerWaitHandle : VaultSemaphoreManagerBase
    {

        public VaultSemaphoreManagerWaitHandle(Configuration configuration)
            : base(configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            CreateSemaphoreFactory(configuration);
        }

        private void CreateSemaphoreFactory(Configuration configuration)
        {
            var base64AccountEmail = configuration.ExportGoogleServiceAccountEmail.SHA1();

            // Backed by named OS wait handles, so the counts are shared only among processes on
            // the same machine.
            _semaphoreMatter = new WaitHandleDistributedSemaphore("MIGRATION_MATTER_SEMAPHORE_" + base64AccountEmail,
                maxCount: 60, null, false);

            _semaphoreExport = new WaitHandleDistributedSemaphore("MIGRATION_EXPORT_SEMAPHORE_" + base64AccountEmail,
                maxCount: configuration.GoogleVaultExportConcurrentExportLimit, null, false);
        }
    }

}
