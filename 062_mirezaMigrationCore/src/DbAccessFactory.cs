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
        /// Caches one access object per context key for the process; Padlock guards every read and
        /// write.
        /// </summary>
        private static readonly Dictionary<string, IDbAccess> Storage = new Dictionary<string, IDbAccess>();

        private static readonly object Padlock = new object();

        public static IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceSqlServer = false, bool ignoreCase = false)
        {
            return Create(new DbContext(configuration, type, DbContext.SHARED_USER_KEY, inheritedMembers, forceSqlServer, ignoreCase));
        }

        public static IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers = true, bool forceSqlServer = false, bool ignoreCase = false)
        {
            return Create(new DbContext(configuration, type, userId, inheritedMembers, forceSqlServer, ignoreCase));
        }

        /// <summary>
        /// Skips storing the result, but still returns a cached instance if one already exists for
        /// the key.
        /// </summary>
        public static IDbAccess CreateNonCached(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false, bool ignoreCase = false)
        {
            return Create(new DbContext(configuration, type, userId, inheritedMembers, forceSqlServer, ignoreCase),
                false);
        }

        /// <summary>
        /// The first access created for a key is reused by all later callers, whatever their cache
        /// setting.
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
            // DbAccessFactory is used here only as the context type needed to build a schema
            // saver.
            var ctx = new DbContext(configuration, typeof(DbAccessFactory), DbContext.SHARED_USER_KEY, true);
            return ctx.CreateSchemaSaver();
        }

        public static bool RemoveCacheFiles(Configuration configuration)
        {
            CreateSchemaSaver(configuration).RemoveCacheFiles();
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
        /// Drops all cached access objects so that later calls build new ones.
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
    }
}
