/*
 * Reads pending history items for a domain from a Redis list and trims them once they have been
 * handled. Initialise stores a connection string. The first call to GetItems or RemoveItems opens
 * a ConnectionMultiplexer from that string through RedisConnectionHelper and keeps it for later
 * calls until Dispose. Reads and trims go through a retry executer, and the list key is the domain
 * name encoded as ASCII bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using mireza.Common;
using mireza.Migration.Core;

using NLog;

using PoweredBy.MigrationStats.Processor.Interfaces;

using StackExchange.Redis;

namespace PoweredBy.MigrationStats.Processor
{
    public class PersistentHistoryItemReader : IPersistentHistoryItemReader, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetLogger("PersistentHistoryItemReader");

        /// <summary>
        /// The retry settings are fixed for every instance, and both Redis commands share this
        /// executer.
        /// </summary>
        private readonly IRetryExecuter _redisRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 100, 10000));
        private ConnectionMultiplexer _redisConnection;
        private string _sqlConnectionString;

        public void Initialise(string sqlConnectionString)
        {
            if (string.IsNullOrWhiteSpace(sqlConnectionString))
            {
                throw new ArgumentException("sqlConnectionString");
            }

            _sqlConnectionString = sqlConnectionString;
        }

        /// <summary>
        /// Returns an empty list, never null, when there is no connection or database or when the
        /// list is empty.
        /// </summary>
        public List<PersistentHistoryItem> GetItems(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("domain");
            }

            var returnList = new List<PersistentHistoryItem>();

            var redisConnection = GetConnection();

            if (redisConnection != null)
            {
                var db = redisConnection.GetDatabase(RedisDatabase.Migration);

                if (db != null)
                {
                    var redisKey = Encoding.ASCII.GetBytes(domain);

                    _logger.Debug("Retrieving history items from Redis database: {0} for Domain Migration: {1}", db.Database, domain);

                    // The stop index of ListRange is inclusive, so one call returns at most 200000
                    // items, starting from the head of the list.
                    var results = _redisRetryExecuter.Execute(
                        () => db.ListRange(redisKey, 0, 199999), "List PersistentHistoryItems");

                    if (results != null && results.Any())
                    {
                        _logger.Debug("Retrieved {0} history items from Redis database: {1} for Domain Migration: {2}", results.Length, db.Database, domain);

                        // Each Redis value is cast to its raw bytes and deserialised by
                        // PersistentHistoryItem.GetItemFromBytes.
                        returnList = results.Select(x => PersistentHistoryItem.GetItemFromBytes((byte[])x)).ToList();
                    }
                }
            }

            return returnList;
        }

        public void RemoveItems(string domain, int count)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("domain");
            }

            if (count < 0)
            {
                throw new ArgumentException("count");
            }

            var redisConnection = GetConnection();

            if (redisConnection != null)
            {
                var db = redisConnection.GetDatabase(RedisDatabase.Migration);

                if (db != null)
                {
                    var redisKey = Encoding.ASCII.GetBytes(domain);

                    _logger.Debug("Trimming {0} history items from Redis database: {1} for Domain Migration: {2}", count, db.Database, domain);

                    // ListTrim keeps indices from count through -1, the last element, so it drops
                    // the first count items from the head, where GetItems reads. A count of 0
                    // leaves the list unchanged.
                    _redisRetryExecuter.Execute(() => db.ListTrim(redisKey, count, -1), "Trim PersistentHistoryItems");
                }
            }
        }

        /// <summary>
        /// Disposes the connection only if one was opened.
        /// </summary>
        public void Dispose()
        {
            if (_redisConnection != null)
            {
                _redisConnection.Dispose();
            }
        }

        /// <summary>
        /// Creates the connection on first use from the string stored by Initialise, so Initialise
        /// should be called first. Later calls reuse the same connection.
        /// </summary>
        private ConnectionMultiplexer GetConnection()
        {
            if (_redisConnection == null)
            {
                _redisConnection = RedisConnectionHelper.GetConnection(_sqlConnectionString, null);
            }

            return _redisConnection;
        }
    }
}
