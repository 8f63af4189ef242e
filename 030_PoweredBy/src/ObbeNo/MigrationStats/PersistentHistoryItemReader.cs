using mireza.Common;
using mireza.Migration.Core;
using NLog;
using PoweredBy.MigrationStats.Interfaces;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PoweredBy.MigrationStats
{
    /// <summary>
    /// Reads and trims one cache-store list per tenant domain. Initialise must be called before
    /// GetItems or RemoveItems.
    /// </summary>
    public class PersistentHistoryItemReader :
        IPersistentHistoryItemReader
    {
        private string _RedisConnectionString;
        private DatabaseProvider _DatabaseProvider;

        //At this point, we handle any one-off connection issues.
        //Larger issues around connecting still should flow all the way back to the Task Processor, but we can retry transient-type error inside this method.
        //Max retries MUST be hard-coded, because we're in a DLL, which could be called from anywhere.
        private readonly IRetryExecuter _RetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 100, 10000));

        private static readonly Logger _Logger = LogManager.GetLogger("ObbeNo.MigrationStats");

        public PersistentHistoryItemReader() { }

        public void Initialise(string sqlConnectionString, DatabaseProvider databaseProvider)
        {
            if (string.IsNullOrWhiteSpace(sqlConnectionString))
                throw new ArgumentException("sqlConnectionString");

            // Although the parameter is named for SQL, this value is what both methods pass on as
            // the cache connection string.
            _RedisConnectionString = sqlConnectionString;
            _DatabaseProvider = databaseProvider;
        }

        //Even in a task-based, multi-tenant situation, we pass in the domain every time.
        public List<PersistentHistoryItem> GetItems(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
                throw new ArgumentException("domain");

            // Callers always get a list, never null. It stays empty when there is no connection,
            // no database or no stored entries.
            List<PersistentHistoryItem> items = new List<PersistentHistoryItem>();

            ConnectionMultiplexer connection = RedisConnectionHelper.GetCachedConnection(_RedisConnectionString, _DatabaseProvider, "ObbeNo.MigrationStats", null);
            if (connection != null)
            {
                IDatabase db = connection.GetDatabase(RedisDatabase.TempDataStatistics);
                if (db != null)
                {
                    // Both methods build the key the same way, so reads and trims address the same
                    // list.
                    byte[] key = Encoding.ASCII.GetBytes(domain);

                    _Logger.Debug("Getting records from Redis DB '{0}' for domain '{1}'", db.Database, domain);

                    // The stop index is inclusive, so 0 to 19999 returns at most 20,000 entries,
                    // counted from the head of the list.
                    RedisValue[] records = _RetryExecuter.Execute(() => { return db.ListRange(key, 0, 20000 - 1); }, "PersistentHistoryItemReader.GetItems", null, false);
                    if (records != null && records.Length > 0)
                    {
                        _Logger.Debug("Retrieved {0} migration persistent items from Redis DB '{1}' for domain '{2}'", records.Length, db.Database, domain);
                        items = records.Select(c => PersistentHistoryItem.GetItemFromBytes(c)).ToList();
                    }
                }
            }

            return items;
        }

        //Even in a task-based, multi-tenant situation, we pass in the domain every time.
        public void RemoveItems(string domain, int count)
        {
            if (string.IsNullOrWhiteSpace(domain))
                throw new ArgumentException("domain");

            // Zero is allowed and leaves the list unchanged.
            if (count < 0)
                throw new ArgumentException("count");

            ConnectionMultiplexer connection = RedisConnectionHelper.GetCachedConnection(_RedisConnectionString, _DatabaseProvider, "ObbeNo.MigrationStats", null);
            if (connection != null)
            {
                IDatabase db = connection.GetDatabase(RedisDatabase.TempDataStatistics);
                if (db != null)
                {
                    byte[] key = Encoding.ASCII.GetBytes(domain);

                    _Logger.Debug("Removing {0} items from Redis DB '{1}' for domain '{2}'", count, db.Database, domain);

                    // Keeps index count through the last element, dropping the first count
                    // entries. With count 5 on 12 entries, 7 remain. A count at or beyond the
                    // length empties the list.
                    _RetryExecuter.Execute(() => { db.ListTrim(key, count, -1); }, "PersistentHistoryItemReader.GetItems", false, false);
                }
            }
        }
    }
}
