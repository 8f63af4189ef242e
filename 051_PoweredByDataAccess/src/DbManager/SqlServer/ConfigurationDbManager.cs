/*
 * Creates and migrates per-configuration databases, each named by a configuration Guid, by running
 * a migration script from the application folder against them. The constructor derives a
 * master-catalog connection string for server-level work (existence checks, CREATE DATABASE,
 * backups) and keeps the original string for the migration itself. EnsureDbUpToDate records every
 * database it backs up in _backupDatabases. EnsureAllDatabasesUpToDate clears that list before a
 * run, and RevertToPreviousVersion restores each recorded database and then clears the list, so a
 * revert undoes only the latest run.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.DbManager.Interfaces;
using mireza.Common.Exceptions;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public partial class ConfigurationDbManager : BaseSqlDbManager, IConfigurationDbManager
    {
        private const string MIGRATION_SCRIPT_NAME = "ConfigurationTotalMigrationScript.sql";
        /// <summary>
        /// A new database gets the simple recovery model and AUTO_CLOSE off as soon as it is
        /// created.
        /// </summary>
        private const string CREATE_DATABASE_SCRIPT = "CREATE DATABASE [{0}]; ALTER DATABASE [{0}] SET RECOVERY SIMPLE; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;";
        private readonly string _serverConnectionString;
        private readonly string _dbConnectionString;

        public ConfigurationDbManager(IConnectionFactory connectionFactory) : this(connectionFactory.ConnectionString) { }

        /// <summary>
        /// Databases backed up since the list was last cleared, in backup order;
        /// RevertToPreviousVersion reads this list.
        /// </summary>
        private readonly List<string> _backupDatabases = new List<string>();

        /// <summary>
        /// Example: "Server=s;Database=Main" keeps its credentials, and InitialCatalog is switched
        /// to master for _serverConnectionString.
        /// </summary>
        public ConfigurationDbManager(string connectionString)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = MASTER_DATABASE_NAME
            };

            this._serverConnectionString = sqlBuilder.ConnectionString;
            this._dbConnectionString = connectionString;
        }

        /// <summary>
        /// Returns true only when this call created the database. It returns false when the
        /// database already existed (after migrating it) and also when the database is missing and
        /// createIfNotExists is false; in that second case no script runs. An existing database is
        /// backed up first when backUpDatabase is set, but a newly created one never is. The full
        /// script runs on every call, so each batch has to be safe to run again.
        /// </summary>
        public bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false)
        {
            ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));
            try
            {
                bool dbCreated = false;
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                using (SqlConnection connection = new SqlConnection(_serverConnectionString))
                {
                    connection.Open();
                    if (!CheckDatabaseExists(databaseName, connection))
                    {
                        if (createIfNotExists)
                        {
                            connection.Execute(string.Format(CREATE_DATABASE_SCRIPT, databaseName));
                            dbCreated = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (backUpDatabase)
                    {
                        BackupDB(databaseName, connection);
                        _backupDatabases.Add(databaseName);
                    }
                }

                // The script path is under the application's base directory and is read on every
                // call.
                string script = ReadScriptFromFile(System.IO.Path.Combine(baseDirectory, MIGRATION_SCRIPT_NAME));
                string[] statements = ParseSqlBatch(script);

                using (SqlConnection connection = new SqlConnection(_dbConnectionString))
                {
                    connection.Open();
                    // ChangeDatabase moves from the connection string's default catalog to the
                    // target database while keeping the same credentials.
                    connection.ChangeDatabase(databaseName);

                    // Batches run one by one without a transaction. A failing batch stops the
                    // rest, and batches that already ran stay applied.
                    statements.ToList().ForEach(query =>
                   {
                        connection.Execute(query);
                   });
                }

                return dbCreated;
            }
            catch (Exception e)
            {
                // Every failure, including a missing script file, reaches the caller as
                // DatabaseUpdateException with the original error inside.
                throw new DatabaseUpdateException($"Error while updating database {databaseName}", e);
            }
        }

        /// <summary>
        /// Only configuration databases that already exist are migrated; ids without a database are
        /// skipped, and nothing is created. An exception from one database stops the loop for the
        /// rest.
        /// </summary>
        public void EnsureAllDatabasesUpToDate(bool backUpDatabase)
        {
            _backupDatabases.Clear();
            IList<Guid> configurationIds = GetConfigurationIds(_dbConnectionString);
            foreach (Guid configurationId in configurationIds)
            {
                string databaseName = configurationId.ToString();
                using (SqlConnection serverConnection = new SqlConnection(_serverConnectionString))
                {
                    serverConnection.Open();
                    if (CheckDatabaseExists(databaseName, serverConnection))
                    {
                        EnsureDbUpToDate(databaseName, backUpDatabase: backUpDatabase);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the recorded databases in backup order. The list is cleared only after every
        /// restore returns, so a throw leaves it intact.
        /// </summary>
        public void RevertToPreviousVersion()
        {
            if (_backupDatabases != null && _backupDatabases.Count > 0)
            {
                _backupDatabases.ForEach(backupedDatabase =>
                {
                    RevertToPreviousVersion(_serverConnectionString, backupedDatabase);
                });
                _backupDatabases.Clear();
            }
        }
    }
}
