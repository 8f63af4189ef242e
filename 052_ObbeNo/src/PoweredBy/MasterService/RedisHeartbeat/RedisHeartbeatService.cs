/*
 * Checks Redis by writing and then deleting a large test string. It does this on demand and in a
 * background loop every five minutes while migrations are running. The on-demand check and the
 * loop share a cached health flag and the time it was last set, so IsRedisHealthy answers from the
 * cache for 60 seconds. Start must be called for the loop to run, and Dispose cancels it. Three or
 * more consecutive loop failures raise OnRedisConnectionFailure.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.DataAccess;
using PoweredBy.MasterService.Utils;
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.RedisHeartbeat
{
    public class RedisHeartbeatService : IRedisHeartbeatService, IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("RedisHeartbeatService");

        private readonly IConnectionFactory _connectionFactory;
        private readonly IOverallMigrationsState _overallMigrationsState;

        public event EventHandler<EventArgs> OnRedisConnectionFailure;

        /// <summary>
        /// Only the background loop changes this count; a passing test resets it to zero, but
        /// skipped rounds do not.
        /// </summary>
        private int _consecutiveHeartbeatFailures = 0;
        private CancellationTokenSource _cts;
        private Task _runningTask;
        private volatile bool _cachedHealthy = true;
        /// <summary>
        /// Holds the UTC ticks when _cachedHealthy was last set; starting at DateTime.MinValue
        /// makes the first IsRedisHealthy call run a real test.
        /// </summary>
        private long _cacheExpiry = DateTime.MinValue.Ticks;

        public RedisHeartbeatService(
            IConnectionFactory connectionFactory,
            IOverallMigrationsState overallMigrationsState)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _overallMigrationsState = overallMigrationsState ?? throw new ArgumentNullException(nameof(overallMigrationsState));
        }

        public void Start()
        {
            // A task that is still running blocks a second start; a completed or faulted one lets
            // Start create a fresh cancellation source and loop.
            if (_runningTask != null && !_runningTask.IsCompleted && !_runningTask.IsFaulted)
            {
                Logger.Warn("Redis heartbeat is already running.");
                return;
            }

            _cts = new CancellationTokenSource();
            _runningTask = Task.Factory.StartNew(() => StartContinuousHealthCheckAsync(), TaskCreationOptions.LongRunning);
        }

        public async Task<bool> HealthCheckRedisService()
        {
            return await PerformRedisTestAsync("radis-healthcheck");
        }

        public bool IsRedisHealthy()
        {
            long expiry = System.Threading.Volatile.Read(ref _cacheExpiry);
            // Example: a result stored 45 seconds ago is returned as is; at 61 seconds a new
            // blocking test runs and restamps the time.
            if ((DateTime.UtcNow - new DateTime(expiry, DateTimeKind.Utc)).TotalSeconds < 60d)
            {
                return _cachedHealthy;
            }

            // Cache expired, call the async method synchronously
            bool healthy = TaskHelper.ExecuteSyncTask(() => HealthCheckRedisService());
            _cachedHealthy = healthy;
            System.Threading.Volatile.Write(ref _cacheExpiry, DateTime.UtcNow.Ticks);
            return healthy;
        }

        public void Dispose()
        {
            // This only signals the loop, which stops when its current delay is cancelled.
            _cts?.Cancel();
        }

        /// <summary>
        /// Returns true only if both the write and the delete of a sizeInBytes string of 'X'
        /// succeed; any exception, including a connection failure, is logged and turned into false,
        /// so callers never see it.
        /// </summary>
        private async Task<bool> PerformRedisTestAsync(string key, int sizeInBytes = 200 * 1024)
        {
            try
            {
                ConnectionMultiplexer connection = RedisConnectionHelper.GetCachedConnection(
                    _connectionFactory.ConnectionString,
                    _connectionFactory.DatabaseProvider,
                    "RedisHeartbeatService",
                    "RadisConnectorConnection");

                // Generate test value
                string testValue = new string('X', sizeInBytes);

                IDatabase db = connection.GetDatabase(RedisDatabase.UnknownTasks); // Use appropriate DB

                // Write test data
                if (db.KeyExists(key))
                    await db.KeyDeleteAsync(key);

                await db.StringSetAsync(key, testValue);

                // Cleanup immediately
                await db.KeyDeleteAsync(key);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Redis read/write test failed.");
                return false;
            }
        }

        private void ReportHeartbeatFailure()
        {
            try
            {
                // Handler exceptions are caught here so a failing subscriber cannot stop the
                // heartbeat loop.
                EventsExtensions.Raise(EventArgs.Empty, this, ref OnRedisConnectionFailure);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to report Redis heartbeat failure via Master gRPC.");
            }
        }

        private async Task StartContinuousHealthCheckAsync()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // The wait comes before each check, so the first test runs five minutes after
                    // Start; cancelling the token ends the wait with an exception.
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(300), _cts.Token);

                    // Don't try if no rooms are running
                    if (_overallMigrationsState.GetRunningMigrations().Count == 0)
                        continue;

                    // Uses 1 MiB, larger than the 200 KiB on-demand test.
                    bool success = await PerformRedisTestAsync("radis-heartbeat", 1024 * 1024);
                    if (success)
                    {
                        Logger.Trace("Redis heartbeat passed.");
                        _consecutiveHeartbeatFailures = 0;
                        _cachedHealthy = true;
                        System.Threading.Volatile.Write(ref _cacheExpiry, DateTime.UtcNow.Ticks);
                    }
                    else
                    {
                        Logger.Warn("Redis heartbeat failed.");
                        _consecutiveHeartbeatFailures++;
                        _cachedHealthy = false;
                        System.Threading.Volatile.Write(ref _cacheExpiry, DateTime.UtcNow.Ticks);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error during Redis heartbeat: {0}", ex.Message);
                    // Unlike the false-result path, this does not update the cached health flag.
                    _consecutiveHeartbeatFailures++;
                }

                // Once the count reaches three, the event fires on every later failing round too,
                // at the third, fourth and fifth failures, until a success resets the count.
                if (_consecutiveHeartbeatFailures >= 3)
                {
                    Logger.Error("Redis heartbeat failed {0} times in a row. Reporting failure.", _consecutiveHeartbeatFailures);
                    ReportHeartbeatFailure();
                }
            }
        }
    }
}
