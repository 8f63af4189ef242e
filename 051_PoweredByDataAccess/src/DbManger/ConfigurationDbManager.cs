/*
 * Brings SQL Server databases up to date by running one migration script, read from the
 * application's base directory, against each target database. A missing database can be created
 * first, or an existing one backed up first. Existence checks, creation and backups use a
 * connection to master derived from the given string. The script runs on the original connection
 * switched to the target database. Backed-up names are kept in instance state so
 * RevertToPreviousVersion can restore them. EnsureAllDatabasesUpToDate clears that list first, so
 * a revert covers only its latest run.
 */
using System;
using mireza.Common.Exceptions;
using Dapper;
using Pri.LongPath;
using System.Linq;
using System.Data.SqlClient;
using mireza.Common;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.DbManger
{
    public class ConfigurationDbManager : BaseSqlDbManager, IConfigurationDbManager
    {
        private const string MIGRATION_SCRIPT_NAME = "ConfigurationTotalMigrationScript.sql";
        /// <summary>
        /// A new database gets the simple recovery model and AUTO_CLOSE OFF, and {0} is the
        /// database name in all three statements.
        /// </summary>
        private const string CREATE_DATABASE_SCRIPT = "CREATE DATABASE [{0}]; ALTER DATABASE [{0}] SET RECOVERY SIMPLE; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;";
        private readonly string _serverConnectionString;
        private readonly string _dbConnectionString;

        public ConfigurationDbManager(IConnectionFactory connectionFactory) : this(connectionFactory.ConnectionString)
        {
        }

        /// <summary>
        /// Names of databases backed up by this instance: EnsureDbUpToDate adds to it, and both
        /// EnsureAllDatabasesUpToDate and RevertToPreviousVersion clear it.
        /// </summary>
        private readonly List<string> _backupDatabases = new List<string>();

        /// <summary>
        /// Keeps the string as given for the configuration store and for migrations, and derives a
        /// copy pointing at master for server-level work.
        /// </summary>
        public ConfigurationDbManager(string connectionString)
        {
            ThrowIf.Argument.IsEmpty(connectionString, "connectionString");

            var builder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = MASTER_DATABASE_NAME
            };
            _serverConnectionString = builder.ConnectionString;
            _dbConnectionString = connectionString;
        }

        /// <summary>
        /// Returns true only when this call created the database. It returns false both when the
        /// database is missing and creation is off, in which case no script runs, and when an
        /// existing database was migrated. Backups are taken only of existing databases, and any
        /// failure is rethrown as DatabaseUpdateException wrapping the original.
        /// </summary>
        public bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false)
        {
            ThrowIf.Argument.IsEmpty(databaseName, "databaseName");
            try
            {
                var wasCreated = false;
                var scriptDirectory = AppDomain.CurrentDomain.BaseDirectory;

                using (var cn = new SqlConnection(_serverConnectionString))
                {
                    cn.Open();
                    if (!CheckDatabaseExists(databaseName, cn))
                    {
                        if (createIfNotExists)
                        {
                            cn.Execute(string.Format(CREATE_DATABASE_SCRIPT, databaseName));
                            wasCreated = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (backUpDatabase)
                    {
                        BackupDB(databaseName, cn);
                        _backupDatabases.Add(databaseName);
                    }
                }
                // Every call runs the whole script, including against databases that were migrated
                // before.
                string originalScript = ReadScriptFromFile(Path.Combine(scriptDirectory, MIGRATION_SCRIPT_NAME));

                var script = originalScript;
                string[] statements = ParseSqlBatch(script);

                using (var cn = new SqlConnection(_dbConnectionString))
                {
                    cn.Open();
                    // ChangeDatabase makes the batches run in the target database whatever catalog
                    // the connection string names.
                    cn.ChangeDatabase(databaseName);
                    // Batches run one at a time in script order, and a failing batch stops the
                    // rest. No transaction here wraps them, so earlier batches are not undone.
                    statements.ToList().ForEach(query => cn.Execute(query));
                }
                return wasCreated;
            }
            catch (Exception e)
            {
                throw new DatabaseUpdateException("Error while updating database " + databaseName, e);
            }
        }


        /// <summary>
        /// Each configuration ID's string is treated as a database name, and IDs with no database
        /// are skipped. The backup list is cleared first, so a later revert restores only databases
        /// backed up in this run.
        /// </summary>
        public void EnsureAllDatabasesUpToDate(bool backUpDatabase)
        {
            _backupDatabases.Clear();

            var configurationIds = GetConfigurationIds(_dbConnectionString);

            foreach (var configurationId in configurationIds)
            {
                var confDatabaseName = configurationId.ToString();
                using (var cn = new SqlConnection(_serverConnectionString))
                {
                    cn.Open();
                    if (CheckDatabaseExists(confDatabaseName, cn))
                    {
                        EnsureDbUpToDate(confDatabaseName, createIfNotExists: false, backUpDatabase: backUpDatabase);
                    }
                }
            }
        }

        /// <summary>
        /// Restores every database this instance backed up from its .bak file, then clears the list
        /// so that a second call does nothing.
        /// </summary>
        public void RevertToPreviousVersion()
        {
            if (_backupDatabases != null && _backupDatabases.Count > 0)
            {
                _backupDatabases.ForEach(backupedDatabase => RevertToPreviousVersion(_serverConnectionString, backupedDatabase));
                _backupDatabases.Clear();
            }
        }
    }
}
