/*
 * Creates and migrates per-domain databases named by the domain names that GetDomainNames returns,
 * using the domain migration script from the application folder. Server-level work (existence
 * checks, CREATE DATABASE, backups) goes through a master-catalog connection string, and the
 * script runs through the original one. _backupDatabases records backups from the latest
 * EnsureAllDatabasesUpToDate run so that RevertToPreviousVersion can restore them. Unlike the
 * configuration manager, the constructor does not reject an empty string, and migration errors
 * reach the caller unwrapped.
 */
using Dapper;
using PoweredBy.DataAccess.DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using mireza.Common;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public partial class DomainSqlDbManager : BaseSqlDbManager, IDomainSqlDbManager
    {
        private const string MIGRATION_SCRIPT_NAME = "DomainTotalMigrationScript.sql";
        private const string CREATE_DATABASE_SCRIPT = "CREATE DATABASE [{0}]; ALTER DATABASE [{0}] SET RECOVERY SIMPLE; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;";
        private readonly string _serverConnectionString;
        private readonly string _dbConnectionString;

        public DomainSqlDbManager(IConnectionFactory connectionFactory) : this(connectionFactory.ConnectionString) { }

        /// <summary>
        /// Databases backed up since the list was last cleared; RevertToPreviousVersion restores
        /// them and then empties the list.
        /// </summary>
        private readonly List<string> _backupDatabases = new List<string>();

        public DomainSqlDbManager(string connectionString)
        {
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = MASTER_DATABASE_NAME
            };
            this._serverConnectionString = sqlBuilder.ConnectionString;
            this._dbConnectionString = connectionString;
        }

        /// <summary>
        /// Returns true only when this call created the database; a missing database with
        /// createIfNotExists false returns false and runs nothing. Existing databases are backed up
        /// before migrating when backUpDatabase is set.
        /// </summary>
        public bool EnsureDbUpToDate(string databaseName, bool createIfNotExists = false, bool backUpDatabase = false)
        {
            ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));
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
                    else return false;
                }
                else if (backUpDatabase)
                {
                    BackupDB(databaseName, connection);
                    _backupDatabases.Add(databaseName);
                }
            }

            string script = ReadScriptFromFile(Path.Combine(baseDirectory, MIGRATION_SCRIPT_NAME));
            string[] statements = ParseSqlBatch(script);

            using (SqlConnection connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                // Switches to the domain database while keeping the original credentials.
                connection.ChangeDatabase(databaseName);

                // Batches run in order without a transaction; an exception stops the rest and
                // propagates unchanged.
                statements.ToList().ForEach(query =>
                {
                    connection.Execute(query);
                });
            }
            return dbCreated;
        }

        /// <summary>
        /// Migrates only domain databases that already exist. Names are lowercased by
        /// GetDomainNames, so the existence check looks for the lowercase name.
        /// </summary>
        public void EnsureAllDatabasesUpToDate(bool backUpDatabase)
        {
            _backupDatabases.Clear();
            IList<string> domains = GetDomainNames(_dbConnectionString);
            foreach (string domainName in domains)
            {
                string databaseName = domainName.ToString();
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
        /// Restores each recorded database and then clears the list; a throw leaves the list as it
        /// was.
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
