/*
 * Hands out database access objects and schema savers built from a configuration and an object
 * type, by way of DbContext. The three Create overloads each build a DbContext and pass it to
 * Create(DbContext). That method keeps one IDbAccess per DbContext.DbKey in a process-wide static
 * cache, guarded by a lock. The database-level helpers (cache file removal, existence check,
 * connection test, create and remove) each build a new schema saver through CreateSchemaSaver and
 * forward one call to it.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class DbAccessFactory
    {
        /// <summary>
        /// Static, so entries live for the whole process and are shared by every caller whose
        /// context yields the same key.
        /// </summary>
        private static readonly Dictionary<string, IDbAccess> DbAccessCache = new Dictionary<string, IDbAccess>();
        private static readonly object LockThis = new object();

        /// <summary>
        /// Passes an empty user id, so it only suits types that DbContext treats as not per user.
        /// </summary>
        public static IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceSqlServer = false)
        {
            var dbContext = new DbContext(configuration, type, string.Empty, inheritedMembers, forceSqlServer);
            return Create(dbContext);
        }

        public static IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false)
        {
            var dbContext = new DbContext(configuration, type, userId, inheritedMembers, forceSqlServer);
            return Create(dbContext);
        }

        public static IDbAccess CreateNonCached(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false)
        {
            var dbContext = new DbContext(configuration, type, userId, inheritedMembers, forceSqlServer);
            return Create(dbContext, false);
        }

        /// <summary>
        /// The lock makes the lookup and the insert one step, so two threads with the same key
        /// can't both create and store an instance. A cached entry is returned even when cache is
        /// false; the flag only decides whether a newly created instance is stored.
        /// </summary>
        public static IDbAccess Create(DbContext dbContext, bool cache = true)
        {
            lock (LockThis)
            {
                if (DbAccessCache.ContainsKey(dbContext.DbKey))
                {
                    return DbAccessCache[dbContext.DbKey];
                }

                IDbAccess result = dbContext.CreateDbAccess();

                if (cache)
                {
                    DbAccessCache[dbContext.DbKey] = result;
                }

                return result;
            }
        }

        public static IDbSchemaSaver CreateSchemaSaver(Configuration configuration)
        {
            // Uses DbAccessFactory itself as the owner type, with an empty user id and inherited
            // members on; a new saver is built on every call.
            var dbContext = new DbContext(configuration, typeof(DbAccessFactory), string.Empty, true);

            return dbContext.CreateSchemaSaver();
        }

        public static bool RemoveCacheFiles(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            schemaSaver.RemoveCacheFiles();

            // Returns true once the saver call returns; no result from the saver is passed back.
            return true;
        }

        /// <summary>
        /// Checks to see if the common database exists.
        /// </summary>
        /// <returns></returns>
        public static bool DatabaseExists(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);

            return schemaSaver.DatabaseExists();
        }

        /// <summary>
        /// Test that we can connect at all to the database.
        /// </summary>
        /// <returns></returns>
        public static bool TestConnection(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            return schemaSaver.TestConnection();
        }

        /// <summary>
        /// Remove the database from SQL server
        /// </summary>
        /// <returns></returns>
        public static bool RemoveDatabase(Configuration configuration, bool removeNonLocalDb = false)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            schemaSaver.RemoveDatabase(removeNonLocalDb);
            return true;
        }

        /// <summary>
        /// Create new database on SQL server
        /// </summary>
        /// <returns></returns>
        public static bool CreateDatabase(Configuration configuration)
        {
            var schemaSaver = CreateSchemaSaver(configuration);
            schemaSaver.CreateDatabase();
            return true;
        }
    }
}
