/*
 * Sets up, checks, tests, wipes and removes the database that holds migration statistics and
 * cached item records, and passes all storage work to DbAccessFactory. For a non-local database, a
 * fixed table of entity types drives the per-table work. Each type gets an accessor built with the
 * statistics prefix, its Tablelist flag and whether it is in AllListEntyClasses, and that accessor
 * is then used to create, schema-check or clear the table. A local database skips the per-type
 * steps and uses only the factory's database-level calls. ApplicationName, and for non-local or
 * multi-server setups a SQL connection string, must be filled before DatabaseExists is called,
 * which throws otherwise.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core
{
    /// <summary>
    /// This class is for creadting migration milestone meta data databases
    /// accross diffrent database types
    /// the class manages specital cases:
    ///
    /// - Creation of a database,
    /// - No creation of a database as only a file is required,
    /// - creation of schame
    /// - clean up of all items
    /// </summary>
    public class DatabaseCreator
    {
        /// <summary>
        /// Lists every entity type whose table is created, schema-checked and cleared for a
        /// non-local database. The value is passed as the fourth argument to DbAccessFactory.Create
        /// for that type, and InternalMailMessage is the only entry set to false.
        /// </summary>
        private static readonly Dictionary<Type, Boolean> Tablelist = new Dictionary<Type, bool>
        {
            { typeof(UserStatistics), true},
            { typeof(TotalStatistics), true},
            { typeof(ItemResultExport), true},
            { typeof(ItemResultImport), true},
            { typeof(InternalAppointment), true},
            { typeof(InternalMailMessage), false},
            { typeof(InternalJournalRecord), true},
            { typeof(InternalGroup),true },
            { typeof(InternalGroupMember), true},
            { typeof(InternalContact), true},
            { typeof(InternalCalendar), true},
            { typeof(InternalLabel), true},
            { typeof(InternalAddressBook), true},
            { typeof(InternalDocument), true},
            { typeof(InternalChatMessage), true},
            { typeof(InternalDocumentRecord), true},
            { typeof(InternalSite), true},
            { typeof(InternalTask), true},
            { typeof(InternalNote), true},
            { typeof(InternalUserCache), true},
            { typeof(InternalObjectCache), true},
            { typeof(InternalDictionaryCache), true},
            { typeof(InternalAdUserCache), true},
            { typeof(InternalSignature), true},
            { typeof(InternalOutOfOffice), true},
            { typeof(InternalDelegateUser), true},
            { typeof(InternalFilter), true},
            { typeof(InternalForwardingSettings), true},
            { typeof(InternalPopSettings), true},
            { typeof(InternalImapSettings), true},
            { typeof(InternalNickname), true},
            { typeof(InternalProcessingItem), true},
            { typeof(InternalSkipItem), true},
            { typeof(InternalSharePointSite), true},
            { typeof(InternalSharePointCache), true},
            { typeof(InternalMatter), true},
            { typeof(InternalDriveUserStatus), true},
            { typeof(InternalTeamDriveMembers), true},
            { typeof(InternalSharePointItem), true},
            { typeof(InternalO365GroupCache), true},
            { typeof(InternalDropboxUserGroupCache), true},
            { typeof(InternalDropboxItem), true},
            { typeof(InternalSharingLinkNotification), true},
        };

        /// <summary>
        /// Types listed here get true as the fifth Create argument; every other type gets false.
        /// </summary>
        private static readonly HashSet<Type> AllListEntyClasses = new HashSet<Type>
        {
                typeof(TotalStatistics),
                typeof(UserStatistics)
            };

        /// <summary>
        /// Ensures that the database does not need a setup
        /// </summary>
        /// <param name="configuration">the config needed to create the DB </param>
        /// <returns>true if either a database exists or no database is required</returns>
        public static Boolean DatabaseExists(Configuration configuration)
        {
            // All three guards throw the same generic Exception with the same resource message, so
            // a caller cannot tell from the exception which value was missing. ApplicationName is
            // always required, and a SQL connection string is also required once the database is
            // non-local or the migration spans several servers.
            if (String.IsNullOrEmpty(configuration.ApplicationName))
            {
                Exception exception = new Exception(Resources.DatabaseCreatorRequiredParameters);
                throw exception;
            }
            else if (configuration.UsesNonLocalDb && string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                Exception exception = new Exception(Resources.DatabaseCreatorRequiredParameters);
                throw exception;
            }
            else if (configuration.MultiServerMigration && string.IsNullOrEmpty(configuration.SqlConnectionString))
            {
                Exception exception = new Exception(Resources.DatabaseCreatorRequiredParameters);
                throw exception;
            }

            return DbAccessFactory.DatabaseExists(configuration);
        }

        public static Boolean TestConnection(Configuration configuration, string connectionString, string appName)
        {
            // Both arguments are only checked for presence. The connection test itself runs from
            // the configuration alone, so they must be non-empty but do not choose what is tested.
            if (String.IsNullOrEmpty(connectionString) || String.IsNullOrEmpty(appName))
            {
                Exception exception = new Exception(Resources.DatabaseCreatorRequiredParameters);
                throw exception;
            }

            return DbAccessFactory.TestConnection(configuration);
        }

        /// <summary>
        /// Ensures that the current DB is destroyed and at the end free to use by another migration
        /// </summary>
        public static Boolean RemoveDatabase(Configuration configuration)
        {
            // Passes true for the factory flag, whereas ClearDatabase passes false before it
            // recreates the database.
            return DbAccessFactory.RemoveDatabase(configuration, true);
        }

        /// <summary>
        /// Creates the database and tables
        /// </summary>
        public static Boolean CreateDatabase(Configuration configuration)
        {
            // The returned flag comes only from this database-level call. The per-table Create
            // calls below have their results discarded and do not affect it, and for a local
            // database no tables are touched here.
            Boolean databaseAvailable = DbAccessFactory.CreateDatabase(configuration);
            
            if (configuration.UsesNonLocalDb)
            {
                foreach (Type type in Tablelist.Keys)
                {
                    DbAccessFactory.Create(configuration,
                        type, 
                        ConfigurationServices.PREFIX_MIGRATION_STATISTICS,
                        Tablelist[type], AllListEntyClasses.Contains(type));
                }
            }

            return databaseAvailable;
        }

        public static void EnsureSchema(Configuration configuration, string connectionString, string appName)
        {
            // connectionString and appName are not read; the configuration decides everything.
            // Only a non-local database is schema-checked: each Tablelist type plus the drive file
            // mapping table.
            if (configuration.UsesNonLocalDb)
            {
                foreach (Type type in DatabaseCreator.Tablelist.Keys)
                {
                    DbAccessFactory
                        .Create(configuration, type, ConfigurationServices.PREFIX_MIGRATION_STATISTICS, Tablelist[type],
                            AllListEntyClasses.Contains(type))
                        .CheckSchema();
                }

                DbAccessFactory.Create(configuration, typeof(InternalSystemAddressBookContact),
                    ConfigurationServices.PREFIX_MIGRATION_STATISTICS, true, false);

                DbAccessFactory.Create(configuration, typeof(InternalDriveFileMapping),
                   ConfigurationServices.PREFIX_MIGRATION_STATISTICS, true, false)
             .CheckSchema();
            }
        }

        public static Boolean ClearDatabase(Configuration configuration)
        {
            // Pooled SQLite connections can keep the database file open, so the pools are cleared
            // before the remove and recreate steps.
            SQLiteConnection.ClearAllPools();
            // Removal must come before creation; the results of both calls are ignored.
            DbAccessFactory.RemoveDatabase(configuration, false);
            DbAccessFactory.CreateDatabase(configuration);

            // For a non-local database the tables are then emptied one by one, including the two
            // types that are not in Tablelist.
            if (configuration.UsesNonLocalDb)
            {
                foreach (Type type in Tablelist.Keys)
                {
                    DbAccessFactory.Create(configuration,
                            type, 
                            ConfigurationServices.PREFIX_MIGRATION_STATISTICS, Tablelist[type],
                            AllListEntyClasses.Contains(type))
                        .Clear();
                }

                DbAccessFactory.Create(configuration, typeof(InternalSystemAddressBookContact),
                    ConfigurationServices.PREFIX_MIGRATION_STATISTICS, true, false).Clear();

                DbAccessFactory.Create(configuration, typeof(InternalDriveFileMapping),
                    ConfigurationServices.PREFIX_MIGRATION_STATISTICS, true, false).Clear();
            }

            // Always returns true, even if removal or creation reported failure.
            return true;
        }
    }
}
