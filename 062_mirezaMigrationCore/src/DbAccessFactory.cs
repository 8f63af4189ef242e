/*
 * Builds IDbAccess objects from DbContext descriptions and keeps them in a process-wide dictionary
 * keyed by DbContext.DbKey, so repeated requests with the same key share one object. Every read or
 * change of that dictionary takes the Padlock lock. Database-wide operations such as existence
 * checks, connection tests, creation and removal go through a schema saver built for the shared
 * user key. The purge and remove methods drop cache entries, so later calls build fresh objects.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class DbAccessFactory
    {
        public DbAccessFactory()
        {
        }
        /// <summary>
        /// Keyed by DbContext.DbKey; entries stay for the whole process until they are purged or
        /// removed.
        /// </summary>
        private static readonly Dictionary<string, IDbAccess> Storage = new Dictionary<string, IDbAccess>();

        private static readonly object Padlock = new object();

        public static IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceSqlServer = false, bool ignoreCase = false)
        {
            return Create(new DbContext(configuration, type, DbContext.SHARED_USER_KEY, inheritedMembers, forceSqlServer, ignoreCase));
        }

        /// <param name="useCache">false: a new access is not stored for later callers (see Create(DbContext, bool)).</param>
        public static IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers = true, bool forceSqlServer = false, bool ignoreCase = false, bool useCache = true)
        {
            return Create(new DbContext(configuration, type, userId, inheritedMembers, forceSqlServer, ignoreCase), useCache);
        }

        public static IDbAccess CreateNonCached(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false, bool ignoreCase = false)
        {
            return Create(new DbContext(configuration, type, userId, inheritedMembers, forceSqlServer, ignoreCase),
                false);
        }

        /// <summary>
        /// A key already in Storage is returned even when cache is false; cache only decides
        /// whether a newly built object is stored. Building happens inside the lock, so with
        /// caching on, concurrent calls for one key get a single object.
        /// </summary>
        public static IDbAccess Create(DbContext dbContext, bool cache = true)
        {
            lock (Padlock)
            {
                if (Storage.ContainsKey(dbContext.DbKey)) return Storage[dbContext.DbKey];

                var result = dbContext.CreateDbAccess();
                if (cache)
                {
                    Storage[dbContext.DbKey] = result;
                }

                return result;
            }
        }

        public static IDbSchemaSaver CreateSchemaSaver(Configuration configuration)
        {
            // The context uses the shared user key, and its saver serves only database-wide calls.
            var ctx = new DbContext(configuration, typeof(DbAccessFactory), DbContext.SHARED_USER_KEY, true);
            return ctx.CreateSchemaSaver();
        }

        public static bool RemoveCacheFiles(Configuration configuration)
        {
            CreateSchemaSaver(configuration).RemoveCacheFiles();
            // The result is constant: true whenever the saver call returns.
            return true;
        }

        public static bool DatabaseExists(Configuration configuration)
        {
            return CreateSchemaSaver(configuration).DatabaseExists();
        }

        public static bool TestConnection(Configuration configuration)
        {
            return CreateSchemaSaver(configuration).TestConnection();
        }

        public static bool RemoveDatabase(Configuration configuration, bool removeNonLocalDb = false)
        {
            CreateSchemaSaver(configuration).RemoveDatabase(removeNonLocalDb);
            return true;
        }

        public static bool CreateDatabase(Configuration configuration)
        {
            CreateSchemaSaver(configuration).CreateDatabase();
            return true;
        }

        /// <summary>
        /// Clears every cached access; objects already handed out are not disposed here, only
        /// forgotten.
        /// </summary>
        public static void PurgeMappedKeys()
        {
            if (Storage == null)
                return;

            lock (Padlock)
            {
                Storage.Clear();
            }
        }

        /// <summary>
        /// Drops one cached access object (every key it is stored under), so the next call for its
        /// type and user builds a new one.
        /// </summary>
        public static void RemoveFromCache(IDbAccess dbAccess)
        {
            if (dbAccess == null)
                return;

            lock (Padlock)
            {
                // Matches by reference; the keys are copied to a list first because a Dictionary
                // cannot be changed while it is being enumerated.
                foreach (var key in Storage.Where(o => ReferenceEquals(o.Value, dbAccess)).Select(o => o.Key).ToList())
                {
                    Storage.Remove(key);
                }
            }
        }

        /// <summary>
        /// Drops the cached access objects of one application (their keys carry its database name).
        /// </summary>
        public static void RemoveMappedKeysByApplicationName(string applicationName)
        {
            if (string.IsNullOrEmpty(applicationName))
                return;

            lock (Padlock)
            {
                // This is a substring match, so a name that occurs inside other keys, such as
                // "Mig" inside a key holding "Mig2", drops those entries too.
                foreach (var key in Storage.Keys.Where(k => k.Contains(applicationName)).ToList())
                {
                    Storage.Remove(key);
                }
            }
        }
    }
}
