/*
 * Sets up, checks, clears and removes the migration database through DbAccessFactory. DB_ENTRIES
 * lists the entity types that get tables, each with the inheritedMembers flag used when its access
 * object is built; CreateDatabase, EnsureSchema and ClearDatabase each walk that list under the
 * shared user key. Database-level work goes to the factory's schema saver, and table-level work
 * goes to IDbAccess objects that the factory may return from its cache. Per-type work in those
 * three methods runs only when UsesNonLocalDb is set.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.InternalObjects.MailboxRules;
using mireza.Migration.Core.InternalObjects.TeamPlanner;

namespace mireza.Migration.Core
{
    public class DatabaseCreator
    {
        /// <summary>
        /// Each value is the inheritedMembers argument for that type's access object; only
        /// InternalMailMessage and CloudStorageMailMetadata pass false. Adding a type here gives it
        /// a table in all three walks.
        /// </summary>
        private static readonly Dictionary<Type, bool> DB_ENTRIES = new Dictionary<Type, bool>
        {
            {typeof(UserStatistics), true},
            {typeof(TotalStatistics), true},
            {typeof(ItemResultExport), true},
            {typeof(ItemResultImport), true},
            {typeof(InternalAppointment), true},
            {typeof(InternalMailMessage), false},
            {typeof(CloudStorageMailMetadata), false},
            {typeof(InternalJournalRecord), true},
            {typeof(InternalGroup), true},
            {typeof(InternalGroupMember), true},
            {typeof(InternalContact), true},
            {typeof(InternalCalendar), true},
            {typeof(InternalLabel), true},
            {typeof(InternalAddressBook), true},
            {typeof(InternalDocument), true},
            {typeof(InternalChatMessage), true},
            {typeof(InternalObjects.InternalPrivateChatRehydrationMessage), true},
            {typeof(InternalObjects.InternalPrivateChatRehydrationMessageEntry), true},
            {typeof(InternalDocumentRecord), true},
            {typeof(InternalSite), true},
            {typeof(InternalTask), true},
            {typeof(InternalNote), true},
            {typeof(InternalMailRule), true},
            {typeof(InternalUserCache), true},
            {typeof(InternalGroupCache), true},
            {typeof(InternalObjectCache), true},
            {typeof(InternalDictionaryCache), true},
            {typeof(InternalAdUserCache), true},
            {typeof(InternalSignature), true},
            {typeof(InternalOutOfOffice), true},
            {typeof(InternalDelegateUser), true},
            {typeof(InternalFilter), true},
            {typeof(InternalForwardingSettings), true},
            {typeof(InternalPopSettings), true},
            {typeof(InternalImapSettings), true},
            {typeof(InternalNickname), true},
            {typeof(InternalProcessingItem), true},
            {typeof(InternalSkipItem), true},
            {typeof(InternalSharePointCache), true},
            {typeof(InternalMatter), true},
            {typeof(InternalDriveUserStatus), true},
            {typeof(InternalTeamDriveMembers), true},
            {typeof(InternalSharePointItem), true},
            {typeof(InternalCloudStorageObject), true},
            {typeof(InternalDropboxUserGroupCache), true},
            {typeof(InternalDropboxItem), true},
            {typeof(InternalSharingLinkNotification), true},
            {typeof(InternalChannelFileSystemInfo), true},
            {typeof(InternalSharePointMigrationApiImportJob), true},
            {typeof(InternalTeamPlan), true},
            {typeof(InternalTeamPlanBucket), true},
            {typeof(InternalTeamPlanTask), true},
            {typeof(FailedItemRetry), true},
            {typeof(InternalMailDelegateSettings), true},
            {typeof(InternalTeamChannelToSpaceMapping), true}
        };

        /// <summary>
        /// These are the statistics types; CreateDatabase builds their access objects with useCache
        /// false, so they are not stored in the factory cache there.
        /// </summary>
        private static readonly HashSet<Type> DONT_CACHED_CONTEXT_TYPES = new HashSet<Type>(new[]
        {
            typeof(TotalStatistics),
            typeof(UserStatistics),
            typeof(MultipleSourceAccountUserStatistics),
        });
        
        /// <summary>
        /// Validates before asking: an application name is always required, and a connection string
        /// is required when the database is non-local or the migration is multi-server. Either gap
        /// throws ConfigurationException instead of returning false.
        /// </summary>
        public static bool DatabaseExists(Configuration configuration)
        {
            if (string.IsNullOrEmpty(configuration.ApplicationName))
                throw new ConfigurationException("No app name specified!");

            if (configuration.UsesNonLocalDb && string.IsNullOrEmpty(configuration.SqlConnectionString))
                throw new ConfigurationException("Sql connection string not set!");
            
            if(configuration.MultiServerMigration && string.IsNullOrEmpty(configuration.SqlConnectionString))
                throw new ConfigurationException("Sql connection string not set!");
            
            return DbAccessFactory.DatabaseExists(configuration);
        }

        /// <summary>
        /// An empty connectionString or appName is rejected through ThrowIf before the schema saver
        /// tests the connection described by configuration.
        /// </summary>
        public static bool TestConnection(Configuration configuration, string connectionString, string appName)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(appName, nameof(appName));

            return DbAccessFactory.TestConnection(configuration);
        }

        /// <summary>
        /// Passes removeNonLocalDb as true, whereas ClearDatabase uses the factory's default of
        /// false.
        /// </summary>
        public static bool RemoveDatabase(Configuration configuration)
        {
            return DbAccessFactory.RemoveDatabase(configuration, true);
        }

        /// <summary>
        /// Tables for the listed types are created only for a non-local database, on that database
        /// (the server's, as the name says: a type kept in SQLite has a file per user, and there is
        /// no user here); the returned value comes from database creation alone.
        /// </summary>
        public static bool CreateDatabase(Configuration configuration)
        {
            var result = DbAccessFactory.CreateDatabase(configuration);
            if (configuration.UsesNonLocalDb)
                foreach (var type in DB_ENTRIES.Keys)
                    DbAccessFactory.Create(configuration, type, DbContext.SHARED_USER_KEY, DB_ENTRIES[type], forceSqlServer: true, useCache: !DONT_CACHED_CONTEXT_TYPES.Contains(type))
                        ;
            return result;
        }

        /// <summary>
        /// MultipleSourceAccountUserStatistics is not in DB_ENTRIES, so its shared access object is
        /// built only by this separate call, which has no UsesNonLocalDb check.
        /// </summary>
        public static void CreateMultipleSourceAccountStatisticsTable(Configuration configuration)
        {
            var type = typeof(MultipleSourceAccountUserStatistics);
            DbAccessFactory.Create(configuration, type, DbContext.SHARED_USER_KEY, true, DONT_CACHED_CONTEXT_TYPES.Contains(type));

        }

        /// <summary>
        /// Runs CheckSchema on the shared access object of each listed type and of
        /// InternalDriveFileMapping; it does nothing for a local database.
        /// </summary>
        public static void EnsureSchema(Configuration configuration, string connectionString, string appName)
        {
            if (configuration.UsesNonLocalDb)
            {
                foreach (var type in DB_ENTRIES.Keys)
                    DbAccessFactory.Create(configuration, type, DbContext.SHARED_USER_KEY, DB_ENTRIES[type], DONT_CACHED_CONTEXT_TYPES.Contains(type)).CheckSchema();
                DbAccessFactory.Create(configuration, typeof(InternalSystemAddressBookContact), DbContext.SHARED_USER_KEY, true);
                DbAccessFactory.Create(configuration, typeof(InternalDriveFileMapping), DbContext.SHARED_USER_KEY, true).CheckSchema();
            }
        }

        public static bool ClearDatabase(Configuration configuration)
        {
            // Pooled SQLite connections are released first, so they do not hold the database open
            // while it is removed.
            SQLiteClearAllPools();
            // Removal uses the default removeNonLocalDb, then the database is created again before
            // its tables are cleared.
            DbAccessFactory.RemoveDatabase(configuration);
            DbAccessFactory.CreateDatabase(configuration);
            if (configuration.UsesNonLocalDb)
            {
                // These access objects may come from the factory cache, so clearing goes through
                // the same objects that other code already holds.
                foreach (var type in DB_ENTRIES.Keys)
                    DbAccessFactory.Create(configuration, type, DbContext.SHARED_USER_KEY, DB_ENTRIES[type], DONT_CACHED_CONTEXT_TYPES.Contains(type))
                        .Clear();
                DbAccessFactory.Create(configuration, typeof(InternalSystemAddressBookContact), DbContext.SHARED_USER_KEY, true).Clear();
                DbAccessFactory.Create(configuration, typeof(InternalDriveFileMapping), DbContext.SHARED_USER_KEY, true).Clear();
            }
            // Always true when no step throws.
            return true;
        }

        public static void SQLiteClearAllPools()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
        }
    }
}
