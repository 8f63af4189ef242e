/*
 * Process-wide cache of UserStatistics objects, keyed first by the configuration's ApplicationName
 * and then by user id. Every access to the shared map happens under one lock. GetUserStatistics
 * returns the cached object or creates, stores and returns a new one, so repeated calls for the
 * same application and user share one instance. GetUserStatisticsNonCached builds a fresh object
 * each time and does not store it. Clear and Remove act only on entries that are already cached.
 */
using System.Collections.Generic;
using mireza.Migration.Core.LicenseV2;

namespace mireza.Migration.Core
{
    public static class StatisticsManager
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Dictionary<string, UserStatistics>> Statistics =
            new Dictionary<string, Dictionary<string, UserStatistics>>();
        
        public static void Clear(Configuration configuration)
        {
            lock (Sync)
            {
                if (Statistics.ContainsKey(configuration.ApplicationName))
                {
                    // Empties the application's inner map without calling Delete on its entries;
                    // the empty inner map itself stays in place.
                    Statistics[configuration.ApplicationName].Clear();
                }
            }
        }

        public static void Remove(Configuration configuration, string user)
        {
            lock (Sync)
            {
                if (Statistics.ContainsKey(configuration.ApplicationName) &&
                    Statistics[configuration.ApplicationName].ContainsKey(user))
                {
                    // Delete is called on the cached object, but its entry stays in the map, so a
                    // later GetUserStatistics for this user returns this same object.
                    Statistics[configuration.ApplicationName][user].Delete();
                }
            }
        }

        public static UserStatistics GetUserStatisticsNonCached(Configuration configuration, string user)
        {
            var userConfig = configuration.LocateUserFromUserId(user);
            // A user id that the configuration cannot locate still gets statistics, with an empty
            // export name.
            var exportName = userConfig != null ? userConfig.ExportName : string.Empty;
            var userStats = new UserStatistics(configuration, createDbAccessors: true)
            {
                UserId = user,
                UserExportName = exportName
            };
            return userStats;
        }

        public static UserStatistics GetUserStatistics(Configuration configuration, string user)
        {
            UserStatistics userStats;
            lock (Sync)
            {
                // The inner map for an application is created on its first request.
                if (!Statistics.ContainsKey(configuration.ApplicationName))
                {
                    Statistics[configuration.ApplicationName] = new Dictionary<string, UserStatistics>();
                }
                if (Statistics[configuration.ApplicationName].ContainsKey(user))
                {
                    userStats = Statistics[configuration.ApplicationName][user];
                }
                else
                {
                    var userConfig = configuration.LocateUserFromUserId(user);
                    var exportName = userConfig != null ? userConfig.ExportName : string.Empty;
                    var stats = new UserStatistics(configuration, createDbAccessors: true)
                    {
                        UserId = user,
                        UserExportName = exportName
                    };
                    Statistics[configuration.ApplicationName][user] = stats;
                    userStats = stats;
                }
            }
            return userStats;
        }
    }
}
