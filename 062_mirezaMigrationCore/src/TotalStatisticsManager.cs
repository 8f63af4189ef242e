/*
 * Keeps one cached TotalStatistics object per ApplicationName and moves these counters between the
 * process, a Redis hash and SQL Server. In multi-server runs, each slave calls
 * SendTotalStatisticsToRedis to write its loaded snapshot as one hash field under its slaveId. The
 * master reads the summed totals through GetStatisticsFromRedis or GetAndLoadInstance. Clear
 * resets the local cache entry and, on the master side only, deletes the shared hash. All access
 * to the cache dictionary goes through the Locker object, so creation and replacement of an
 * application's entry are serialized.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using Newtonsoft.Json;
    using NLog;
    using StackExchange.Redis;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public static class TotalStatisticsManager
    {
        /// <summary>
        /// Named after the class, so log output is grouped under TotalStatisticsManager.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(TotalStatisticsManager));

        /// <summary>
        /// Statistic container
        /// </summary>
        private static readonly ConcurrentDictionary<string, TotalStatistics> TotalStatistics = new ConcurrentDictionary<string, TotalStatistics>();

        /// <summary>
        /// The lock object
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Gets an instance of Statistics class.
        /// </summary>
        /// <param name="configuration">The configuration</param>
        /// <param name="dbAccess">The database acess.</param>
        /// <returns>Instance of Statistics class</returns>
        public static TotalStatistics GetInstance(Configuration configuration, IDbAccess dbAccess = null)
        {
            // Instances are shared per configuration.ApplicationName, so a dbAccess passed here
            // only takes effect on the first call for that name.
            return GetInstanceInternal(configuration, dbAccess);
        }

        /// <summary>
        /// Returns counters filled from storage: in multi-server mode these are totals summed from
        /// Redis, otherwise the local cached instance after Load.
        /// </summary>
        public static TotalStatistics GetAndLoadInstance(Configuration configuration)
        {
            // The cache entry is created even in multi-server mode, where a separate aggregated
            // object is returned in its place.
            var statistics = GetInstanceInternal(configuration, null);
            if (configuration.MultiServerMigration)
            {
                // The returned object is a new instance built from Redis, not the cached one, so
                // changes to it do not reach the cache.
                statistics = GetStatisticsFromRedis(configuration);
            }
            else
            {
                statistics.Load();
            }
            return statistics;
        }

        /// <summary>
        /// Clear container
        /// </summary>
        public static void Clear(Configuration configuration)
        {
            // Slaves skip the Redis delete so that clearing on one slave does not erase the
            // snapshots other slaves have posted.
            if (configuration.MultiServerMigration && !configuration.SlaveSide)
            {
                ClearRedis(configuration);
            }
            lock (Locker)
            {
                // An entry is replaced only if one already exists, so Clear never creates an entry
                // for an application that has not yet asked for one.
                if (TotalStatistics.ContainsKey(configuration.ApplicationName))
                {
                    // The replacement is built without a dbAccess, whatever was passed when the
                    // entry was first created.
                    TotalStatistics[configuration.ApplicationName] = new TotalStatistics(configuration);
                }
            }
        }

        private static void ClearRedis(Configuration configuration)
        {
            var connection = RedisConnectionHelper.GetCachedConnection(configuration, nameof(TotalStatisticsManager), null);
            var database = connection.GetDatabase(RedisDatabase.Statistics);
            database.KeyDelete(GetStatisticsKey(configuration));
        }

        /// <summary>
        /// Loads this process's counters and stores them as JSON under field slaveId of the
        /// application's hash. Redis HashSet overwrites an existing field, so repeated sends
        /// replace this slave's earlier snapshot instead of adding to it.
        /// </summary>
        public static void SendTotalStatisticsToRedis(Configuration configuration, string slaveId)
        {
            var statistics = GetInstance(configuration);
            statistics.Load();
            var connection = RedisConnectionHelper.GetCachedConnection(configuration, nameof(TotalStatisticsManager), null);
            var database = connection.GetDatabase(RedisDatabase.Statistics);

            // The write runs through the default retry policy, and the string labels the operation
            // for that helper.
            RetryHelper.GetDefault().Execute(() => database.HashSet(GetStatisticsKey(configuration), slaveId, JsonConvert.SerializeObject(statistics)), "Remote TotalStatistics SendStatistics HashSet");
        }

        /// <summary>
        /// Builds the Redis hash key for an application, for example ApplicationName "Mig1" gives
        /// "Mig1_STATISTICS".
        /// </summary>
        private static string GetStatisticsKey(Configuration configuration)
        {
            return configuration.ApplicationName + "_STATISTICS";
        }
        
        /// <summary>
        /// Sums every slave's snapshot field by field into a new TotalStatistics. An empty or
        /// missing hash returns the new instance with no counters added.
        /// </summary>
        public static TotalStatistics GetStatisticsFromRedis(Configuration configuration)
        {
            var connection = RedisConnectionHelper.GetCachedConnection(configuration, nameof(TotalStatisticsManager), null);
            var database = connection.GetDatabase(RedisDatabase.Statistics);
            var totalStatistics = new TotalStatistics();
            var lst = RetryHelper.GetDefault().Execute(() => database.HashGetAll(GetStatisticsKey(configuration)),
                                                       "Remote TotalStatistics GetStatistics HashGetAll");

            // Each hash entry's Name is the slaveId and its Value is the JSON written by
            // SendTotalStatisticsToRedis.
            foreach (var item in lst)
            {
                try
                {
                    // For example, two slaves with EmailImportSuccess 10 and 5 give a total of 15
                    // after the loop.
                    var stats = JsonConvert.DeserializeObject<TotalStatistics>(item.Value);

                    totalStatistics.AppointmentExportFailure += stats.AppointmentExportFailure;
                    totalStatistics.AppointmentExportSuccess += stats.AppointmentExportSuccess;
                    totalStatistics.AppointmentImportFailure += stats.AppointmentImportFailure;
                    totalStatistics.AppointmentImportSuccess += stats.AppointmentImportSuccess;

                    totalStatistics.ContactExportFailure += stats.ContactExportFailure;
                    totalStatistics.ContactExportSuccess += stats.ContactExportSuccess;
                    totalStatistics.ContactImportFailure += stats.ContactImportFailure;
                    totalStatistics.ContactImportSuccess += stats.ContactImportSuccess;

                    totalStatistics.DocumentExportFailure += stats.DocumentExportFailure;
                    totalStatistics.DocumentExportSuccess += stats.DocumentExportSuccess;
                    totalStatistics.DocumentImportFailure += stats.DocumentImportFailure;
                    totalStatistics.DocumentImportSuccess += stats.DocumentImportSuccess;

                    totalStatistics.EmailExportFailure += stats.EmailExportFailure;
                    totalStatistics.EmailExportSuccess += stats.EmailExportSuccess;
                    totalStatistics.EmailImportFailure += stats.EmailImportFailure;
                    totalStatistics.EmailImportSuccess += stats.EmailImportSuccess;

                    totalStatistics.GroupExportFailure += stats.GroupExportFailure;
                    totalStatistics.GroupExportSuccess += stats.GroupExportSuccess;
                    totalStatistics.GroupImportFailure += stats.GroupImportFailure;
                    totalStatistics.GroupImportSuccess += stats.GroupImportSuccess;

                    totalStatistics.NoteExportFailure += stats.NoteExportFailure;
                    totalStatistics.NoteExportSuccess += stats.NoteExportSuccess;
                    totalStatistics.NoteImportFailure += stats.NoteImportFailure;
                    totalStatistics.NoteImportSuccess += stats.NoteImportSuccess;

                    totalStatistics.OtherExportFailure += stats.OtherExportFailure;
                    totalStatistics.OtherExportSuccess += stats.OtherExportSuccess;
                    totalStatistics.OtherImportFailure += stats.OtherImportFailure;
                    totalStatistics.OtherImportSuccess += stats.OtherImportSuccess;

                    totalStatistics.TaskExportFailure += stats.TaskExportFailure;
                    totalStatistics.TaskExportSuccess += stats.TaskExportSuccess;
                    totalStatistics.TaskImportFailure += stats.TaskImportFailure;
                    totalStatistics.TaskImportSuccess += stats.TaskImportSuccess;

                    totalStatistics.GroupMemberExportSuccess += stats.GroupMemberExportSuccess;
                    totalStatistics.GroupMemberExportFailure += stats.GroupMemberExportFailure;
                    totalStatistics.GroupMemberImportSuccess += stats.GroupMemberImportSuccess;
                    totalStatistics.GroupMemberImportFailure += stats.GroupMemberImportFailure;

                    totalStatistics.ChatMessageExportSuccess += stats.ChatMessageExportSuccess;
                    totalStatistics.ChatMessageExportFailure += stats.ChatMessageExportFailure;
                    totalStatistics.ChatMessageImportSuccess += stats.ChatMessageImportSuccess;
                    totalStatistics.ChatMessageImportFailure += stats.ChatMessageImportFailure;

                    totalStatistics.SiteMetadataExportSuccess += stats.SiteMetadataExportSuccess;
                    totalStatistics.SiteMetadataExportFailure += stats.SiteMetadataExportFailure;
                    totalStatistics.SiteMetadataImportSuccess += stats.SiteMetadataImportSuccess;
                    totalStatistics.SiteMetadataImportFailure += stats.SiteMetadataImportFailure;

                    // Sizes are added across slaves the same way as the counters.
                    totalStatistics.SizeExported += stats.SizeExported;
                    totalStatistics.SizeImported += stats.SizeImported;
                }
                catch (Exception ex)
                {
                    // The doubled braces leave {hostname} and {data} as NLog template
                    // placeholders, which are filled from the field name and raw value.
                    Logger.Error(ex, $"Unable to deserialize {nameof(TotalStatistics)} from Slave {{hostname}}, Data: {{data}}", item.Name, item.Value);
                    // Rethrowing means one unreadable slave entry makes the whole aggregation fail
                    // and return nothing.
                    throw;
                }
            }
            return totalStatistics;
        }

        /// <summary>
        /// GetOrAdd returns the existing entry when the name is present. The constructor argument
        /// is still evaluated on every call, but that extra object is discarded.
        /// </summary>
        private static TotalStatistics GetInstanceInternal(Configuration configuration, IDbAccess dbAccess)
        {
            lock (Locker)
            {
                return TotalStatistics.GetOrAdd(configuration.ApplicationName, new TotalStatistics(configuration, dbAccess));
            }
        }

        /// <summary>
        /// Writes the given counters through a freshly created database accessor for the
        /// TotalStatistics type, not through the cache's instance.
        /// </summary>
        public static void SaveStatisticsToSqlServer(Configuration configuration, TotalStatistics totalStatistics)
        {
            var db = DbAccessFactory.Create(configuration, typeof(TotalStatistics), null, true, true, false);
            db.Save(totalStatistics, true, null);
        }
    }
}
