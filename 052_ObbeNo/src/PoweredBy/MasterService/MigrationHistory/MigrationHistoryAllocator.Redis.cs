using mireza.Migration.Core;
using StackExchange.Redis;

namespace PoweredBy.MasterService.MigrationHistory;

/// <summary>
/// The two sides of an item's history list in Redis (RedisDatabase.MigrationHistory, key
/// MigrationHistoryHelper.GetKey(domain, item)): loading it from the domain's history database
/// before the item runs, and writing back to that database what the worker appended to it.
/// The index of an item is the number of list entries its history database already holds.
/// </summary>
public partial class MigrationHistoryAllocator
{
    private const int PushBatchSize = 5000;

    /// <summary>
    /// Replaces the item's list with the item's rows of the domain's history database and returns
    /// how many were pushed (the item's index). Cancellation is checked between batches.
    /// </summary>
    private int LoadHistory(Configuration configuration, string id, CancellationTokenSource cancelationToken)
    {
        var domainName = configuration.ImportDomain;
        var redis = RedisConnectionHelper.GetCachedConnection(configuration, id, null).GetDatabase((int)RedisDatabase.MigrationHistory);
        var key = MigrationHistoryHelper.GetKey(domainName, id);

        _retryExecuter.Execute(() => redis.KeyDelete(key), "Clearing history list in Redis");

        var count = 0;
        var batch = new List<RedisValue>(PushBatchSize);
        foreach (var item in GetItems<mireza.Migration.Core.MigrationHistory>(configuration, domainName).Where(h => h.UserId == id))
        {
            batch.Add(CreateMigrationCacheArray(item));
            if (batch.Count == PushBatchSize)
            {
                cancelationToken.Token.ThrowIfCancellationRequested();
                count += Push(redis, key, batch);
            }
        }

        if (batch.Count > 0)
        {
            count += Push(redis, key, batch);
        }

        Logger.Trace("{count} history entries of {id} loaded to Redis", count, id);
        return count;
    }

    private int Push(IDatabase redis, RedisKey key, List<RedisValue> batch)
    {
        var values = batch.ToArray();
        batch.Clear();
        _retryExecuter.Execute(() => redis.ListRightPush(key, values), "Writing history list in Redis");
        return values.Length;
    }

    /// <summary>
    /// Writes the list entries of an item from its index on (all of them for an index below
    /// zero) to the domain's history database and records the new index for the item.
    /// </summary>
    private void UpdateRedisMigrationItemIndex(Configuration configuration, string idItem, int index, bool saveToDatabase)
    {
        var domainName = configuration.ImportDomain;
        // One writer per item at a time: the periodic flush and the item's end may meet.
        lock (_stringLocker.GetLockObject(GetKeyForLocker(domainName, idItem)))
        {
            var redis = RedisConnectionHelper.GetCachedConnection(configuration, idItem, null).GetDatabase((int)RedisDatabase.MigrationHistory);
            var key = MigrationHistoryHelper.GetKey(domainName, idItem);
            var start = Math.Max(index, 0);
            RedisValue[] values = _retryExecuter.Execute(() => redis.ListRange(key, start, -1), "Reading history list from Redis");
            if (values == null || values.Length == 0)
            {
                return;
            }

            if (saveToDatabase)
            {
                var dbAccess = DbAccessFactory.CreateNonCached(configuration, typeof(mireza.Migration.Core.MigrationHistory), domainName, true);
                foreach (var value in values)
                {
                    var history = MigrationHistoryHelper.ConvertToMigrationHistory(value, idItem);
                    var row = new mireza.Migration.Core.MigrationHistory { UserId = idItem, Id = history.Id, Hash = history.Hash };
                    dbAccess.Save(row, true);
                }
            }

            var newIndex = start + values.Length;
            lock (LockerLocalhHistory)
            {
                foreach (var state in _dicMigrationHistory.Values.Where(s => s.Configuration.ImportDomain == domainName && s.GetIndex(idItem) >= 0))
                {
                    state.UpdateIndex(idItem, newIndex);
                }
            }
        }
    }

    /// <summary>
    /// The same for an item known only by its import domain, through the configuration of a
    /// tracked migration of that domain.
    /// </summary>
    private void UpdateRedisMigrationItemIndex(string connectionString, string domainName, string idItem, int index, bool saveToDatabase)
    {
        Configuration configuration;
        lock (LockerLocalhHistory)
        {
            configuration = _dicMigrationHistory.Values.Select(s => s.Configuration).FirstOrDefault(c => c.ImportDomain == domainName);
        }

        // With no migration of the domain tracked (an export after the migrations ended), the
        // domain's history database is reached the way the primary reaches its migrations'.
        UpdateRedisMigrationItemIndex(configuration ?? DomainConfiguration(connectionString, domainName), idItem, index, saveToDatabase);
    }

    /// <summary>
    /// A configuration naming only the domain's history database: the platform's database server
    /// (hybrid, multi-server) and the storage of the customer whose project has the domain.
    /// </summary>
    private Configuration DomainConfiguration(string connectionString, string domainName)
    {
        var project = _projectRepository.GetProjectByDomainName(domainName);
        var configuration = new Configuration
        {
            ApplicationName = project?.Id.ToString() ?? domainName,
            // The import domain is read from the import platform's domain setting.
            MigrationPlatformImport = MigrationPlatformImport.Office365,
            ExchangeWsDomainName = domainName,
            SqlConnectionString = connectionString,
            DatabaseProvider = _connectionFactory.DatabaseProvider,
            MultiServerMigration = true,
            UseHybridDb = true,
        };
        PoweredBy.Domain.ConfigurationManagment.ConfigurationUtils.ConfigureStorage(configuration, project?.CustomerId ?? Guid.Empty, false, _storageLocationManager);
        return configuration;
    }
}
