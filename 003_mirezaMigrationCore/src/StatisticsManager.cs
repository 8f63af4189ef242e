/*
 * Keeps one process-wide UserStatistics instance per application name and user id in a static
 * two-level map guarded by a single lock. GetUserStatistics creates and stores an instance on
 * first request and returns that same object afterwards; the non-cached variant builds a fresh one
 * each call without storing it. Clear empties one application's users, and Remove calls Delete on
 * a cached instance.
 */
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class StatisticsManager
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<string, Dictionary<string, UserStatistics>> store = new Dictionary<string, Dictionary<string, UserStatistics>>();

        public static void Clear(Configuration configuration)
        {
            lock (locker)
            {
                // An application never seen by GetUserStatistics has no map, so there is nothing
                // to clear.
                if (store.ContainsKey(configuration.ApplicationName))
                {
                    store[configuration.ApplicationName].Clear();
                }
            }
        }

        public static void Remove(Configuration configuration, string user)
        {
            lock (locker)
            {
                if (store.ContainsKey(configuration.ApplicationName)
                    && store[configuration.ApplicationName].ContainsKey(user))
                {
                    // Delete is called on the cached instance but the entry stays in the map, so a
                    // later GetUserStatistics returns that same object.
                    store[configuration.ApplicationName][user].Delete();
                }
            }
        }

        public static UserStatistics GetUserStatisticsNonCached(Configuration configuration, string user)
        {
            var u = configuration.LocateUserFromUserId(user);
            // The export name is empty when the configuration finds no user for the id.
            var ue = u != null ? u.ExportName : string.Empty;
            var us = new UserStatistics(configuration, true) { UserId = user, UserExportName = ue };
            return us;
        }

        public static UserStatistics GetUserStatistics(Configuration configuration, string user)
        {
            lock (locker)
            {
                // The per-application map is created lazily on first lookup.
                if (!store.ContainsKey(configuration.ApplicationName))
                {
                    store[configuration.ApplicationName] = new Dictionary<string, UserStatistics>();
                }

                if (store[configuration.ApplicationName].ContainsKey(user))
                    return store[configuration.ApplicationName][user];

                var u = configuration.LocateUserFromUserId(user);
                var ue = u != null ? u.ExportName : string.Empty;
                // Built the same way as the non-cached variant, but stored so later calls share
                // it.
                var us = new UserStatistics(configuration, true) { UserId = user, UserExportName = ue };
                store[configuration.ApplicationName][user] = us;
                return us;
            }
        }
    }
}
