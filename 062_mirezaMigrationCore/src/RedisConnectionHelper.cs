/*
 * Supplies StackExchange.Redis multiplexers whose host comes from the platform database's global
 * settings or, when none is set there, from the host part of its SQL connection string.
 * GetConnection opens a fresh connection on every call, for the caller to dispose.
 * GetCachedConnection keeps one multiplexer per cache name in a static dictionary, accessed
 * through a MutexLocker section named "RedisConnectionLock" that Shutdown also uses. Every call
 * resolves the location again through GetOrUpdateRedisLocation, and connections are created
 * through RetryHelper. Passwords are masked by CensorRedisConfigListing before a location is
 * written to the log.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using NLog;
using StackExchange.Redis;

namespace mireza.Migration.Core
{
    public static class RedisConnectionHelper
    {
        private static readonly Logger Log = LogManager.GetLogger(@"Migration.RedisConnectionHelper");
        /// <summary>
        /// Used only by GetOrUpdateRedisLocation. The cache dictionary goes through the named
        /// MutexLocker section instead.
        /// </summary>
        private static readonly object RedisConnectionLock = new object();
        /// <summary>
        /// The key is the cache name alone. Two calls with the same name but different connection
        /// strings get the first multiplexer.
        /// </summary>
        private static readonly Dictionary<string, ConnectionMultiplexer> RedisConnections = new Dictionary<string, ConnectionMultiplexer>();   // key is cache name

        /// <summary>
        /// provides a Redis Cache connection - thread safe
        /// </summary>
        /// <param name="configuration">core configuration</param>
        /// <param name="requester">the requestor returned by the backup plugin for the purpose of more detailed casching</param>
        /// <param name="cacheName">the key to a dictionary of unique connections</param>
        /// <returns>a redis connection</returns>
        /// <summary>
        /// Opens a new Redis connection of its own (not cached), for callers that dispose it when
        /// done.
        /// </summary>
        public static ConnectionMultiplexer GetConnection(Configuration configuration, string requester)
        {
            // Global settings are loaded on every call, and no entry is added to the cache.
            string redisHost = GetOrUpdateRedisLocation(configuration.SqlConnectionString, configuration.DatabaseProvider);
            Log.Trace("Creating a separate Redis connection for {0}.", requester ?? "unnamed");
            return RetryHelper.GetDefault().Execute(() => Connect(redisHost), @"Create Redis Connection");
        }

        /// <summary>
        /// Connects on the thread pool's sockets: under Mono a process whose connection used the
        /// shared socket manager's own IO threads never ends in Environment.Exit.
        /// </summary>
        private static ConnectionMultiplexer Connect(string redisHost)
        {
            // The host string may already carry options, so "cachehost:6379,password=x" becomes
            // "cachehost:6379,password=x,syncTimeout=600000". That sets a 600000 ms, ten-minute,
            // limit on synchronous operations.
            var options = ConfigurationOptions.Parse($"{redisHost},syncTimeout=600000");
            options.SocketManager = SocketManager.ThreadPool;
            return ConnectionMultiplexer.Connect(options);
        }

        public static ConnectionMultiplexer GetCachedConnection(Configuration configuration, string requester, string cacheName = null)
        {
            return GetCachedConnection(configuration.SqlConnectionString, configuration.DatabaseProvider, requester, cacheName);
        }

        /// <summary>
        /// provides a Redis Cache connection - thread safe
        /// </summary>
        /// <param name="sqlConnectionString"></param>
        /// <param name="requester">the requestor returned by the backup plugin for the purpose of more detailed casching</param>
        /// <param name="cacheName">the key to a dictionary of unique connections</param>
        /// <returns>a redis connection</returns>
        public static ConnectionMultiplexer GetCachedConnection(string sqlConnectionString, string requester, string cacheName = null)
        {
            // Connection strings passed without a provider are treated as MsSql.
            return GetCachedConnection(sqlConnectionString, DatabaseProvider.MsSql, requester, cacheName);
        }

        /// <summary>
        /// As above, for the platform database of the given provider: the Redis location is read from
        /// its global settings, else taken from the host of its connection string.
        /// </summary>
        public static ConnectionMultiplexer GetCachedConnection(string sqlConnectionString, DatabaseProvider databaseProvider, string requester, string cacheName = null)
        {
            // Null requester and cacheName fall back to "unnamed" and "default". All callers that
            // omit cacheName therefore share one connection.
            if (requester == null)
            {
                requester = "unnamed";
            }

            if (cacheName == null)
            {
                cacheName = "default";
            }

            Log.Trace("Caching Redis Connection Object from {0} for possible reuse.", requester);

            // The location is resolved before the cache lookup, so the settings load also happens
            // when a cached connection already exists.
            string redisHost = GetOrUpdateRedisLocation(sqlConnectionString, databaseProvider);

            return mireza.Common.MutexLocker.LockAndExecute(() =>
            {
                if (RedisConnections.ContainsKey(cacheName))
                {
                    Log.Trace("Get existing Redis connection for {0} for from configuration connection {1}", requester, CensorRedisConfigListing(redisHost));

                    return RedisConnections[cacheName];
                }

                // The new connection is created and stored within the same locked delegate, so the
                // next caller with this name finds the stored entry.
                ConnectionMultiplexer newConnection = RetryHelper.GetDefault().Execute(() => Connect(redisHost), @"Create Redis Connection");

                Log.Trace("Created Redis connection for {0} at {1}", requester, CensorRedisConfigListing(redisHost));

                // store connection so we can reuse it later
                RedisConnections[cacheName] = newConnection;

                return newConnection;
            }, @"RedisConnectionLock");
        }

        /// <summary>
        /// cleans up connection pool in this worker since done working here
        /// </summary>
        public static void Shutdown()
        {
            // Disposes every stored connection. A failure is logged and the loop moves on to the
            // next entry.
            mireza.Common.MutexLocker.LockAndExecute(() =>
            {
                foreach (var redisConnection in RedisConnections)
                {
                    try
                    {
                        redisConnection.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Could not close Redis Connection for {0}", redisConnection.Key);
                    }
                }
            }, "RedisConnectionLock");
        }

        /// <summary>
        /// Gets the Redis connection string from the global settings or from the database locations in the connection string if not set
        /// </summary>
        /// <param name="sqlConnectionString">the full SQL connection</param>
        /// <returns>the session manager location</returns>
        private static string GetOrUpdateRedisLocation(string sqlConnectionString, DatabaseProvider databaseProvider = DatabaseProvider.MsSql)
        {
            lock (RedisConnectionLock)
            {
                // Settings are reloaded from the database on every call. A non-empty RedisLocation
                // wins over the connection string.
                var globalSettings = new GlobalSettings(sqlConnectionString, databaseProvider);
                globalSettings.Load();
                if (!string.IsNullOrEmpty(globalSettings.RedisLocation))
                {
                    Log.Trace("Reusing registry Redis Location {0}", CensorRedisConfigListing(globalSettings.RedisLocation));

                    // this already has a value
                    return globalSettings.RedisLocation;
                }

                // use the original data source in the connection string - strip off any instance name here
                var redisHost = databaseProvider == DatabaseProvider.PostgreSql
                    ? new Npgsql.NpgsqlConnectionStringBuilder(sqlConnectionString).Host
                    : StringUtil.GetDataLocation(sqlConnectionString);

                if (string.IsNullOrEmpty(redisHost))
                {
                    throw new MissingDataException(
                        $"The original data source in the connection string {CensorRedisConfigListing(sqlConnectionString)} is missing.");
                }

                // Drops any instance name, so "dbserver\SQLEXPRESS" becomes "dbserver".
                var noInstanceNameIndex = redisHost.IndexOf('\\');
                if (noInstanceNameIndex != -1)
                {
                    redisHost = redisHost.Substring(0, noInstanceNameIndex);
                }

                Log.Trace("Extracted Redis Location {0} from SQL Configuration Location", CensorRedisConfigListing(redisHost));

                return redisHost;
            }
        }

        /// <summary>
        /// converts the string to a censored version that doesn't reveal the password in the logs 
        /// </summary>
        /// <param name="connectionString">provided connection string</param>
        /// <returns>censored version</returns>
        private static string CensorRedisConfigListing(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            var censoredConnectionString = connectionString;
            var passwordKey = @"Password=";
            // "Password=" is searched for first and "Pwd=" second, both without regard to case.
            var passwordIndex = connectionString.IndexOf(passwordKey, StringComparison.OrdinalIgnoreCase);
            if (passwordIndex == -1)
            {
                passwordKey = @"Pwd=";
                passwordIndex = connectionString.IndexOf(passwordKey, StringComparison.OrdinalIgnoreCase);
            }

            if (passwordIndex > -1)
            {
                var passwordValueIndex = passwordIndex + passwordKey.Length;
                // The value ends at the next ';' or ','. "host:6379,password=abc,ssl=true" becomes
                // "host:6379,password=****,ssl=true". With no terminator, everything after the key
                // is masked: "Server=db;Pwd=xyz" becomes "Server=db;Pwd=****".
                var passwordEndingIndex = connectionString.IndexOfAny(new[] { ';', ',' }, passwordValueIndex);
                censoredConnectionString = passwordEndingIndex == -1 ? censoredConnectionString.Substring(0, passwordValueIndex) + @"****" : censoredConnectionString.Substring(0, passwordValueIndex) + @"****" + censoredConnectionString.Substring(passwordEndingIndex);
            }

            return censoredConnectionString;
        }
    }
}
