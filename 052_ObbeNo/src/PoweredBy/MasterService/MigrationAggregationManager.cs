/*
 * Tracks, per import domain, which migrations have been registered and, when the last of them
 * ends, appends a record for that domain to a Redis list. Launch validates the request and, under
 * the instance lock, tries a named mutex built from the domain; when the mutex is not obtained,
 * the migration is only added to an existing domain entry. Shutdown clears the migration's flag
 * and pushes the record once every flag for the domain is cleared or the domain was never tracked.
 * Dispose pushes records for domains whose mutex cannot be obtained, then marks the instance
 * disposed so later launches and pushes do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess;
using NLog;
using StackExchange.Redis;
using PoweredBy.Localization;

namespace PoweredBy.MasterService
{
    public partial class MigrationAggregationManager : IMigrationAggregationManager, IDisposable
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly Logger _logger = LogManager.GetLogger(nameof(MigrationAggregationManager));
        /// <summary>
        /// _thisLock guards _migrationsRun and the disposed check across Launch, Shutdown and
        /// Dispose; _pipeLock only guards creation of the Redis connection.
        /// </summary>
        private readonly object _thisLock = new object();
        private readonly object _pipeLock = new object();
        /// <summary>
        /// Maps domain to migration id to a flag: true when added, false after
        /// ShutdownAggregatorProcess; a domain's entry is removed once it triggers a pipe record.
        /// </summary>
        private Dictionary<string, Dictionary<string, bool>> _migrationsRun = new Dictionary<string, Dictionary<string, bool>>();
        private ConnectionMultiplexer _connection;
        private bool disposed;

        public MigrationAggregationManager(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        }

        public void LaunchAggregatorProcess(ProcessingMigrationInfo processMigrationInfo, string migrationId)
        {
            if (disposed)
                return;
            if (processMigrationInfo == null)
                throw new ArgumentNullException(nameof(processMigrationInfo));
            if (processMigrationInfo.Configuration == null)
                throw new ArgumentNullException(nameof(processMigrationInfo.Configuration));
            // An empty customer id is rejected only for non-desktop requests.
            if (!processMigrationInfo.IsRequestForDesktop && processMigrationInfo.Configuration.CustomerId == Guid.Empty)
                throw new ArgumentException(nameof(processMigrationInfo.Configuration.CustomerId));
            if (string.IsNullOrWhiteSpace(processMigrationInfo.Configuration.ImportDomain))
                throw new ArgumentException(nameof(processMigrationInfo.Configuration.ImportDomain));
            if (string.IsNullOrWhiteSpace(processMigrationInfo.Configuration.SqlConnectionString))
                throw new ArgumentException(nameof(processMigrationInfo.Configuration.SqlConnectionString));
            if (processMigrationInfo.Configuration.MigrationHistoryInterval <= 0)
                throw new ArgumentException(nameof(processMigrationInfo.Configuration.MigrationHistoryInterval));
            if (string.IsNullOrWhiteSpace(migrationId))
                throw new ArgumentException(nameof(migrationId));
            lock (_thisLock)
            {
                // Checked again inside the lock because Dispose may have finished between the
                // first check and acquiring the lock.
                if (disposed)
                    return;
                var mutexName = string.Format(PredefinedValues.GLOBAL_AGGREGATION_HISTORY_MUTEX_ID, processMigrationInfo.Configuration.ImportDomain);
                var res = MutexLocker.ExecuteIfLockObtained(() =>
                {
                    AddLaunchAggregator(processMigrationInfo, migrationId);
                }, mutexName);
                // A false result, logged as a failed lock, calls AddMigrationRun with
                // addIfDomainNotExist false. The id then joins a domain that is already tracked,
                // but an untracked domain stays untracked, so its later shutdown takes the
                // not-found branch and pushes a record at once.
                if (!res)
                {
                    _logger.Trace("aggregation history mutex lock failed for the domain: {0}. migrationId: {1}", processMigrationInfo.Configuration.ImportDomain, migrationId);
                    AddMigrationRun(processMigrationInfo.Configuration.ImportDomain, migrationId, false);
                }
            }
        }

        public void ShutdownAggregatorProcess(string domain, string migrationId)
        {
            lock (_thisLock)
            {
                _logger.Debug("Removing migration from pipe. domain: {0}. migrationId: {1}", domain, migrationId);
                bool end = false;

                if (_migrationsRun.ContainsKey(domain))
                {
                    var migrationsRun = _migrationsRun[domain];
                    if (migrationsRun.ContainsKey(migrationId))
                    {
                        // Clearing the flag rather than removing the key keeps the id listed until
                        // the whole domain entry is dropped.
                        migrationsRun[migrationId] = false;
                    }
                    _logger.Debug("After timer's elapsed event. Migrations with domain: {0}. before deleting migration with id: {1}. {2}", domain, string.Join(", ", migrationsRun.Where(e => !e.Value).Select(e => e.Key)));
                    _logger.Debug("After timer's elapsed event. Migrations with domain: {0}. after deleting migration with id: {1}. {2}", domain, string.Join(", ", migrationsRun.Where(e => e.Value).Select(e => e.Key)));
                    // Example: flags {A:true, B:true}. Shutting down A leaves B true, so nothing
                    // is pushed. Shutting down B then makes every flag false, so a record is
                    // pushed with B's id and the domain is removed.
                    if (migrationsRun.All(e => !e.Value))
                    {
                        end = true;
                    }
                    _migrationsRun[domain] = migrationsRun;
                }
                else
                {
                    _logger.Debug("Migration not found in MigrationsRun. domain: {0}. migrationId: {1}", domain, migrationId);
                    // An unknown domain is treated as finished, so a record is still pushed for
                    // it.
                    end = true;
                }

                if (end)
                {
                    _logger.Debug("The last migration is removed from MigrationsRun. domain: {0}. migrationId: {1}", domain, migrationId);
                    // After Dispose this push returns early, so a shutdown then only updates the
                    // dictionary. If the push throws, the exception propagates and the domain
                    // entry stays in place, because Remove comes after it.
                    AddPipeLaunchAggregator(domain, migrationId);
                    _migrationsRun.Remove(domain);
                }
                else
                {
                    _logger.Debug("Now MigrationsRun is not empty. domain: {0}. migrationId: {1}", domain, migrationId);
                }
            }
            return;
        }

        public void Dispose()
        {
            lock (_thisLock)
            {
                if (disposed)
                    return;
                try
                {
                    _logger.Trace("Cleaning migrations run.");
                    foreach (var domain in _migrationsRun.Keys)
                    {
                        // Each domain has its own try, so one failed push does not stop the rest.
                        try
                        {
                            var mutexName = string.Format(PredefinedValues.GLOBAL_AGGREGATION_HISTORY_MUTEX_ID, domain);
                            // The empty action only probes the domain's mutex; a false result
                            // means the lock was not obtained.
                            var res = MutexLocker.ExecuteIfLockObtained(() =>
                            {
                            }, mutexName);
                            if (!res)
                            {
                                _logger.Trace("aggregation history mutex lock {0}. domain: {1}", domain, "Failed");
                                // FirstOrDefault on an empty inner dictionary yields a default
                                // pair whose Key is null, which the check below skips.
                                var migrationToActivate = _migrationsRun[domain].FirstOrDefault();
                                if (!string.IsNullOrEmpty(migrationToActivate.Key))
                                    AddPipeLaunchAggregator(domain, migrationToActivate.Key);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Failed when adding pipe aggregator. domain: {0}", "Failed");
                        }
                    }
                    SignalConnectionMultiplexerDisposing();
                    _logger.Trace("Ending cleaning migrations run.");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed when ending agregator.");
                }
                // Set even when cleanup threw, so a second Dispose returns immediately and later
                // launches do nothing.
                this.disposed = true;
            }
        }
        private void AddPipeLaunchAggregator(string domain, string migrationId)
        {
            // Once disposed, no record is pushed and no connection is opened.
            if (disposed)
                return;
            if (string.IsNullOrWhiteSpace(domain))
                throw new ArgumentException(nameof(domain));
            if (string.IsNullOrWhiteSpace(migrationId))
                throw new ArgumentException(nameof(migrationId));
            try
            {
                var dp = GetConnectionMultiplexer();
                if (dp != null)
                {
                    var db = dp.GetDatabase(RedisDatabase.MasterServiceMigrationData);
                    if (db != null)
                    {
                        // The list key is the domain's ASCII bytes; characters outside ASCII are
                        // encoded as '?'.
                        byte[] key = Encoding.ASCII.GetBytes(domain);
                        // When migrationId is not a GUID, configId stays the default Guid and
                        // ConfigurationId carries that default instead. A parsed id such as
                        // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 is written back in the same dashed
                        // form.
                        if (!Guid.TryParse(migrationId, out var configId))
                            migrationId = PredefinedValues.DESKTOP_MIGRATION_ID;
                        var mh = new PersistentHistoryItem
                        {
                            Id = Guid.Empty.ToString().Replace("-", string.Empty),
                            Size = 0,
                            ItemType = (int)PoweredBy.Common.Models.ConfigurationType.None,
                            Time = DateTime.UtcNow,
                            UserId = "AggregationHistoryGenerator",
                            ConfigurationId = configId.ToString()
                        };
                        RedisValue[] listByteValues = new RedisValue[]
                        {
                            mh.GetBytes(),
                        };
                        _logger.Debug("Adding pipe record for domain {0}.", domain);
                        RetryHelper.GetDefault().Execute(() =>
                        {
                            // ListRightPush appends the single serialized record to the tail of
                            // the domain's list.
                            return db.ListRightPush(key, listByteValues);
                        }, "Redis_AggregationPipe");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "aggregation history generator tryed to get launch from pipe for the domain: {0}", domain);
                // The exception is rethrown after logging, so Shutdown's caller, or the per-domain
                // catch in Dispose, sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Adds migrationId with flag true and never overwrites an existing flag. If the domain is
        /// untracked, an entry is created only when addIfDomainNotExist is true.
        /// </summary>
        private void AddMigrationRun(string domain, string migrationId, bool addIfDomainNotExist)
        {
            if (_migrationsRun.ContainsKey(domain))
            {
                var migrationsRun = _migrationsRun[domain];
                if (!migrationsRun.ContainsKey(migrationId))
                {
                    migrationsRun.Add(migrationId, true);
                }
                _migrationsRun[domain] = migrationsRun;
            }
            else
            {
                if (addIfDomainNotExist)
                    _migrationsRun.Add(domain, new Dictionary<string, bool>() { { migrationId, true } });
            }
        }

        private ConnectionMultiplexer GetConnectionMultiplexer()
        {
            // Double-checked locking: the outer check skips the lock once a connection exists, and
            // the inner check stops two threads that both saw null from each fetching a
            // connection.
            if (_connection == null)
            {
                lock (_pipeLock)
                {
                    if (_connection == null)
                    {
                        _connection = RedisConnectionHelper.GetCachedConnection(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider, nameof(MigrationAggregationManager), null);
                    }
                }
            }
            return _connection;
        }

        private Dictionary<string, string> GetFolderData(ProcessingMigrationInfo processMigrationInfo, string migrationId)
        {
            // Desktop requests substitute the desktop id for both the customer id and the
            // migration id. Because the customer id is parsed and re-formatted, that constant must
            // be a valid GUID, or Guid.Parse throws FormatException.
            var customerId = processMigrationInfo.IsRequestForDesktop ? Guid.Parse(PredefinedValues.DESKTOP_MIGRATION_ID).ToString() : processMigrationInfo.CustomerId.ToString();
            migrationId = processMigrationInfo.IsRequestForDesktop ? PredefinedValues.DESKTOP_MIGRATION_ID : migrationId;
            return new Dictionary<string, string>()
            {
                { PredefinedValues.CUSTOMER_ID, customerId },
                { PredefinedValues.MIGRATION_ID, migrationId },
                { PredefinedValues.DOMAIN, processMigrationInfo.Configuration.ImportDomain },
                { PredefinedValues.MIGRATION_HISTORY_INTERVAL, processMigrationInfo.Configuration.MigrationHistoryInterval.ToString() },
                { PredefinedValues.TRACE_LEVEL, processMigrationInfo.Configuration.TraceLevel.ToString() },
                { PredefinedValues.LICENSE_KEY, processMigrationInfo.Configuration.LicenseKey }
            };
        }
    }
}
