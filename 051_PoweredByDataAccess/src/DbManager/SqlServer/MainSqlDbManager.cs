/*
 * Creates or updates the main database from two script files in the application directory. When
 * the database named by the connection string's catalog is missing, Baseline.sql runs over a
 * master-catalog connection with the database name substituted; otherwise the database is backed
 * up. MigrationScript.sql then runs against the database itself. ExecuteScript always works on the
 * shared _connection, which EnsureDbUpToDate opens before each script.
 */
using System;
using System.Data.SqlClient;
using Dapper;
using System.IO;
using System.Text.RegularExpressions;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public class MainSqlDbManager : BaseSqlDbManager
    {
        private readonly string _serverConnectionString;
        private readonly string _dbConnectionString;
        private readonly string _databaseName;
        /// <summary>
        /// The connection that ExecuteScript and BackupDB use; ExecuteScript may replace it partway
        /// through a script.
        /// </summary>
        private SqlConnection _connection;

        public MainSqlDbManager(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            _databaseName = builder.InitialCatalog;
            builder.InitialCatalog = MASTER_DATABASE_NAME;
            _serverConnectionString = builder.ConnectionString;
            _dbConnectionString = connectionString;
        }

        public void EnsureDbUpToDate()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (_connection = new SqlConnection(_serverConnectionString))
            {
                _connection.Open();
                if (!CheckDatabaseExists(_databaseName, _connection))
                {
                    ExecuteScript(Path.Combine(baseDirectory, "Baseline.sql"), true);
                }
                else
                {
                    BackupDB();
                }
            }
            using (_connection = new SqlConnection(_dbConnectionString))
            {
                _connection.Open();
                ExecuteScript(Path.Combine(baseDirectory, "MigrationScript.sql"));
            }
        }

        public void TurnOffAutoCloseDatabaseOption()
        {
            TurnOffAutoCloseOption(_dbConnectionString, _databaseName);
        }

        public void RevertToPreviousVersion()
        {
            RevertToPreviousVersion(_serverConnectionString, _databaseName);
        }

        public void Commit()
        {
        }

        private void BackupDB()
        {
            BackupDB(_databaseName, _connection);
        }

        private void ExecuteScript(string fileName, bool substitDb = false)
        {
            var fi = new FileInfo(fileName);
            var script = fi.OpenText().ReadToEnd();
            if (substitDb)
            {
                script = SetDbNameFromConnectionString(script, _databaseName);
            }

            var queries = ParseSqlBatch(script);

            // Matches a batch consisting only of a USE of this database plus trailing whitespace.
            // Such a batch is not executed; instead the code reconnects with the database
            // connection string.
            string pattern = string.Format(@"\bUSE\s+\[{0}\]\s+$", _databaseName);
            var regex = new Regex(pattern);
            foreach (var query in queries)
            {
                if (regex.IsMatch(query))
                {
                    // Reconnecting makes the later batches run against the target database instead
                    // of master.
                    _connection.Close();
                    _connection = new SqlConnection(_dbConnectionString);
                    _connection.Open();
                }
                else if (!string.IsNullOrEmpty(query))
                {
                    try
                    {
                        _connection.Execute(query);

                    }
                    catch (SqlException e)
                    {
                        // Puts the failing batch text in the message and keeps the SqlException as
                        // the inner exception; the remaining batches do not run.
                        throw new InvalidOperationException(string.Format("Sql batch failed:\\r\\n{0}", query), e);
                    }
                }
            }
        }
    }
}
