/*
 * Keeps separate statistics rows for import accounts that receive data from more than one source
 * account. The constructor maps each such import name to its user configurations. Only when that
 * map has entries does it run Init, which creates the table, opens database access and inserts a
 * Waiting row for each source configuration. Synchronize later finds a statistics record by UserId
 * and bulk-updates its row, keyed by export name plus import name. SubtractStatistics and
 * CloneStatistics copy values by reflection and return null on any failure.
 */
using mireza.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class MultipleSourceAccountStatisticsSynchronizer : Interfaces.IMultipleSourceAccountStatisticsSynchronizer
    {
        private readonly Configuration configuration;
        /// <summary>
        /// Keys are import names, and each list holds the processed configurations sharing that
        /// name. The constructor replaces this map with the built one, which may be null.
        /// </summary>
        private readonly Dictionary<string, List<UserConfiguration>> sourceAccountToStatisticsAccountMap = new Dictionary<string, List<UserConfiguration>>();
        /// <summary>
        /// False when the map is null or empty; Synchronize then returns at once and Init is never
        /// called.
        /// </summary>
        private readonly bool isMultipleSourceAccountStatisticsEnabled;
        /// <summary>
        /// Assigned only inside Init, so it stays null when the feature is disabled.
        /// </summary>
        private IDbAccess dbAccess;
        private static readonly Logger logger = LogManager.GetLogger(nameof(MultipleSourceAccountStatisticsSynchronizer));

        public MultipleSourceAccountStatisticsSynchronizer(Configuration configuration)
        {
            this.configuration = configuration;

            sourceAccountToStatisticsAccountMap = BuildMultipleSourceAccountMap(configuration);

            isMultipleSourceAccountStatisticsEnabled = sourceAccountToStatisticsAccountMap != null && sourceAccountToStatisticsAccountMap.Any();

            if(isMultipleSourceAccountStatisticsEnabled)
            {
                Init();
            }
        }

        /// <summary>
        /// Both overloads build the same key for one account pair: ExportName plus ImportName here,
        /// and UserExportName plus UserId below. This lets a statistics record reach the row Init
        /// inserted for its configuration.
        /// </summary>
        public string GetUniqueStatisticsId(UserConfiguration userConfiguration) => GetUniqueStatisticsId(userConfiguration.ExportName, userConfiguration.ImportName);
        
        public string GetUniqueStatisticsId(UserStatistics statistics) => GetUniqueStatisticsId(statistics.UserExportName, statistics.UserId);

        /// <summary>
        /// Returns null when UserId is not a key in the map. Otherwise it returns a one-entry
        /// dictionary from the unique id to the statistics' values plus a UniqueId entry; for
        /// example, export name a and user id b give the key ab.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> BuildStatisticsToSend(UserStatistics statistics)
        {
            if(!sourceAccountToStatisticsAccountMap.ContainsKey(statistics.UserId))
            {
                return null;
            }

            Dictionary<string, Dictionary<string, object>> updateTarget = new Dictionary<string, Dictionary<string, object>>();

            Dictionary<string, object> statisticsToSend = statistics.AsDictionary();
            string uniqueId = GetUniqueStatisticsId(statistics);
            statisticsToSend.Add(nameof(MultipleSourceAccountUserStatistics.UniqueId), uniqueId);

            updateTarget.Add(uniqueId, statisticsToSend);

            return updateTarget;
        }

        public void Synchronize(UserStatistics statistics)
        {
            if (!isMultipleSourceAccountStatisticsEnabled)
            {
                return;
            }

            try
            {
                if (!sourceAccountToStatisticsAccountMap.ContainsKey(statistics.UserId))
                {
                    return;
                }

                logger.Trace("Synchronizing statistics. Source Account: {0} ({1})", statistics.UserId, statistics.UserExportName);

                var updateTarget = BuildStatisticsToSend(statistics);

                if (updateTarget != null)
                {
                    // UniqueId is the match column, so only this source and import pair's row is
                    // updated. Any exception, including one from a null dbAccess, is logged and
                    // swallowed.
                    dbAccess.BulkUpdate(updateTarget, nameof(MultipleSourceAccountUserStatistics.UniqueId));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Failed to synchronize multiple source account statistics");
            }
        }

        public Dictionary<string, List<UserConfiguration>> BuildMultipleSourceAccountMap(Configuration configuration)
        {
            try
            {
                // Keeps processed users whose export and import object types match, groups them by
                // import name and keeps groups larger than one. For example, three configurations
                // importing into x become key x with three entries, while a lone one is dropped.
                var multipleSourceAccountConfigurations = configuration.UserConfigurations.Where(o => o.ProcessUser && o.ExportObjectType == o.ObjectType).GroupBy(o => o.ImportName).Where(o => o.Count() > 1);

                Dictionary<string, List<UserConfiguration>> multipleSourceAccountMap = new Dictionary<string, List<UserConfiguration>>();

                foreach (var item in multipleSourceAccountConfigurations)
                {
                    multipleSourceAccountMap.Add(item.Key, item.ToList());
                }

                return multipleSourceAccountMap;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Failed to build multiple source account map");
                return null;
            }
        }

        public UserStatistics SubtractStatistics(UserStatistics minuend, UserStatistics subtrahend)
        {
            UserStatistics result;

            try
            {
                // UserId and SlaveId are copied from the minuend, not subtracted.
                result = new UserStatistics { UserId = minuend.UserId, SlaveId = minuend.SlaveId };

                var minuendDictionary = minuend.AsDictionary();
                var subtrahendDictionary = subtrahend.AsDictionary();
                var type = result.GetType();

                foreach (var subtrahendItem in subtrahendDictionary)
                {
                    var value = subtrahendItem.Value;

                    if (value == null)
                    {
                        continue;
                    }

                    // Only int and long values are subtracted, so minuend 10 minus subtrahend 4
                    // sets 6. Null and other types leave the result property at its default, and a
                    // key absent from the minuend throws, giving a null result.
                    if (value.GetType() == typeof(int) || value.GetType() == typeof(long))
                    {
                        dynamic newValue = minuendDictionary[subtrahendItem.Key] - (dynamic)value;

                        type.GetProperty(subtrahendItem.Key).SetValue(result, newValue, null);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Failed to subtract statistics");
                result = null;
            }

            return result;
        }

        public UserStatistics CloneStatistics(UserStatistics source)
        {
            UserStatistics clone;

            try
            {
                clone = new UserStatistics();

                var type = clone.GetType();
                var sourceDictionary = source.AsDictionary();

                foreach (var sourceItem in sourceDictionary)
                {
                    // If a key has no matching property, GetProperty returns null and the call
                    // throws, which yields a null clone.
                    type.GetProperty(sourceItem.Key).SetValue(clone, sourceItem.Value, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Failed to clone statistics");
                clone = null;
            }

            return clone;
        }

        private string GetUniqueStatisticsId(string exportName, string importName)
        {
            return exportName + importName;
        }

        private void Init()
        {
            try
            {
                logger.Trace($"Init");

                DatabaseCreator.CreateMultipleSourceAccountStatisticsTable(configuration);

                dbAccess = DbAccessFactory.Create(configuration, typeof(MultipleSourceAccountUserStatistics), true);

                // Check if schema already exist
                dbAccess.CheckSchema();

                // One row dictionary is reused: its two name fields are overwritten for each
                // configuration, and State stays Waiting.
                Dictionary<string, object> row = new Dictionary<string, object>()
                {
                    { nameof(MultipleSourceAccountUserStatistics.State), MigrationState.Waiting.ToString() },
                    { nameof(MultipleSourceAccountUserStatistics.UserExportName), string.Empty },
                    { nameof(MultipleSourceAccountUserStatistics.UserId), string.Empty }
                };

                foreach (var item in sourceAccountToStatisticsAccountMap)
                {
                    foreach (var config in item.Value)
                    {
                        row[nameof(MultipleSourceAccountUserStatistics.UserExportName)] = config.ExportName;
                        row[nameof(MultipleSourceAccountUserStatistics.UserId)] = config.ImportName;

                        var multipleSourceAccountStatistics = new MultipleSourceAccountUserStatistics();

                        var sourceIds = new List<string> { GetUniqueStatisticsId(config) };

                        dbAccess.BulkInsert(sourceIds, row, multipleSourceAccountStatistics);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the constructor still completes with the
                // feature marked enabled.
                logger.Error(ex, $"Failed to initialize");
            }
        }
    }
}
