/*
 * Checks for, creates and removes a database through generic connection and command types. It
 * branches at run time on whether the connection is an SQLiteConnection or a SqlConnection, and
 * any other type ends in a DatabaseException. For SQLite the database is the file named by the
 * connection string's data source: existence is a file check, creation makes an empty file, and
 * removal deletes cache files from a data folder. For SQL Server each operation opens the stored
 * server connection and queries sys.databases by a lower-cased name bound as @name. CreateDatabase
 * and RemoveDatabase both call DatabaseExists first and return early when it already answers their
 * question.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using mireza.Common;
using Pri.LongPath;

namespace mireza.Common.Database
{
    /// <summary>
    /// Checks that a database exists and is created first.
    /// This should be used BEFORE changing the connection string to the database name.
    /// </summary>
    public class DbSchemaSaver<T, U>
        : IDbSchemaSaver
        where T : IDbConnection, new()
        where U : IDbCommand, new()
    {
        /// <summary>
        /// Every server query lower-cases this name with the invariant culture, so "Reports" is
        /// looked up, created and dropped as "reports".
        /// </summary>
        readonly string _dbName;
        /// <summary>
        /// Server-level connection string; for SQLite its data source entry also names the database
        /// file.
        /// </summary>
        readonly string _connectionString;
        /// <summary>
        /// Supplies the folder that RemoveCacheFiles scans, keyed by the database name.
        /// </summary>
        readonly FolderContext _folderContext;

        /// <summary>
        /// Constructor. Stores the connection settings; it doesn't connect to the database server.
        /// </summary>
        /// <param name="connectionString">Connection string to database server.</param>
        /// <param name="databaseName">Database to connect to or create</param>
        /// <param name="folderContext">Local storage state.</param>
        public DbSchemaSaver(string connectionString, string databaseName, FolderContext folderContext)
        {
            _dbName = databaseName;
            _connectionString = connectionString;
            _folderContext = folderContext;
        }

        static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("DbSchemaSaver");

        /// <summary>
        /// Connect to the database to verify it exists.
        /// </summary>
        /// <returns>True if the database can be connected to.</returns>
        public bool TestConnection()
        {
            // Success is reported only by Open returning normally; a failed open propagates its
            // exception, so this method either returns true or throws.
            using (var connection = new T {ConnectionString = _connectionString})
            {
                connection.Open();
            }

            return true;
        }

        /// <summary>
        /// Checks if the database exists in the server.
        /// </summary>
        /// <returns>True if the database exists in the server.</returns>
        public bool DatabaseExists()
        {
            // Created without a connection string only so its runtime type can be tested; on the
            // SQLite path no connection is opened.
            using (var connection = new T())
            {
                if (connection is SQLiteConnection)
                {
                    var fileLocation = GetConnectionStringFileLocation(_connectionString);
                    // A connection string with no data source entry yields null, which counts as
                    // not existing.
                    return !string.IsNullOrEmpty(fileLocation) && File.Exists(fileLocation);
                }

                var sql = "select * from sys.databases where name=@name";
                connection.ConnectionString = _connectionString;

                connection.Open();

                using (var dbCommand = new U {Connection = connection, CommandText = sql})
                {
                    // The name travels as a parameter and is not spliced into the SQL text.
                    AddNameParameter(dbCommand, _dbName.ToLower(CultureInfo.InvariantCulture));

                    // Any other connection type reaches this point with the connection already
                    // open and ends in the DatabaseException below.
                    if (connection is SqlConnection)
                    {
                        using var sqlDataReader = dbCommand.ExecuteReader();
                        // True when sys.databases returns at least one row for the name.
                        return sqlDataReader.Read();
                    }

                    throw new DatabaseException("Invalid database type");
                }
            }
        }

        /// <summary>
        /// Removes the database (if it exists).
        /// </summary>
        /// <param name="forceRemoteDbRemove">True to drop a server database.</param>
        public void RemoveDatabase(bool forceRemoteDbRemove)
        {
            // Returns when the database is absent; for SQLite that means the data-source file is
            // missing, so cache files are left alone in that case too.
            if (!DatabaseExists()) return;

            using (var connection = new T())
            {
                if (connection is SQLiteConnection)
                {
                    // For SQLite, removal deletes the files found by RemoveCacheFiles, and
                    // forceRemoteDbRemove plays no part.
                    RemoveCacheFiles();
                    return;
                }

                // Without the flag a server database is left in place and the call returns
                // silently.
                if (forceRemoteDbRemove)
                {
                    if (connection is SqlConnection)
                    {
                        // Pools are cleared and this connection targets master with pooling off,
                        // so no connection held by this process keeps the target database in use
                        // during the drop.
                        SqlConnection.ClearAllPools();
                        connection.ConnectionString = _connectionString + ";Initial Catalog=master;Pooling=false";
                    }
                    else
                    {
                        throw new DatabaseException("Invalid database type");
                    }

                    var sql = new StringBuilder();
                    // Builds one KILL statement per session attached to the database and runs them
                    // so the drop is not blocked. For example, sessions 52 and 60 give 'KILL
                    // 52;KILL 60;'.
                    sql.Append("DECLARE @KillSessions VARCHAR(8000) = ''; SELECT @KillSessions = @KillSessions + 'KILL ' + CONVERT(VARCHAR(5), session_id) + ';' FROM sys.dm_exec_sessions WHERE database_id  = db_id(@name); IF (@KillSessions IS NOT NULL AND @KillSessions != '') BEGIN EXEC(@KillSessions); END"); sql.AppendLine();
                    // The drop runs only if the database still exists. The name is bracket-quoted
                    // because identifiers cannot be parameters, while @name serves the existence
                    // checks.
                    sql.AppendFormat("if exists(select * from sys.databases where name = @name) drop database [{0}]", QuoteIdentifier(_dbName.ToLower(CultureInfo.InvariantCulture)));

                    connection.Open();

                    using (var command = new U {Connection = connection, CommandText = sql.ToString()})
                    {
                        // Both @name references in the batch read this single parameter.
                        AddNameParameter(command, _dbName.ToLower(CultureInfo.InvariantCulture));
                        command.ExecuteNonQuery();
                    }

                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Removes any cache files from the sqlite cache directory
        /// </summary>
        public void RemoveCacheFiles()
        {
            // The folder comes from the FolderContext keyed by the database name, not from the
            // connection string.
            var sqliteDirectory = _folderContext.GetDataFolder(_dbName);

            Logger.Debug("Remove cache files in directory: {DirectoryName}", sqliteDirectory);

            if (Directory.Exists(sqliteDirectory))
            {
                // The patterns match .db3 and .nsf files and also names that continue past those
                // extensions, such as a -journal companion file.
                var files = new System.Collections.Generic.List<string>(Directory.GetFiles(sqliteDirectory, "*.db3*"));
                files.AddRange(Directory.GetFiles(sqliteDirectory, "*.nsf*"));

                // Every delete goes through this executor, configured with a retry count of 10.
                var retryBehaviour = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 10, sleepTime: 5, maxSleep: 10000));

                foreach (var capturedFile in files)
                {
                    // Clearing SQLite pools before each file lets pooled connections release their
                    // file handles, so the delete is not blocked by them.
                    SQLiteConnection.ClearAllPools();

                    try
                    {
                        if (File.Exists(capturedFile))
                        {
                            Logger.Debug("Removing cache file: {CapturedFile}", capturedFile);

                            // The lambda captures the loop variable, so each retry deletes the
                            // same file.
                            retryBehaviour.Execute(() => File.Delete(capturedFile), $"Removing cache file: {capturedFile}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that still cannot be deleted is logged and skipped, and the loop
                        // goes on with the rest, so a locked file does not make the method throw.
                        Logger.Warn("Unable to delete cache file: {CapturedFile}. {ExMessage}", capturedFile, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Create the database based on the connection string.
        /// If the database exists already then this method returns.
        /// </summary>
        public void CreateDatabase()
        {
            // Returns early when the database exists, so a second call does nothing.
            if (DatabaseExists()) return;

            using (var connection = new T {ConnectionString = _connectionString})
            {
                if (connection is SQLiteConnection)
                {
                    var fileLocation = GetConnectionStringFileLocation(_connectionString);
                    if (!string.IsNullOrEmpty(fileLocation) && !File.Exists(fileLocation))
                    {
                        // File.Create makes an empty file, and the using block disposes the stream
                        // at once so the file is not left open.
                        using (File.Create(fileLocation))
                        {
                        }
                    }

                    return;
                }

                if (connection is SqlConnection)
                {
                    // The T-SQL repeats the existence test on the server, and AUTO_CLOSE is turned
                    // off in the same batch as the create.
                    var sql = string.Format("if not exists(select * from sys.databases where name = @name) begin create database [{0}]; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF; end", QuoteIdentifier(_dbName.ToLower(CultureInfo.InvariantCulture)));
                    connection.Open();

                    using (var command = new U { Connection = connection, CommandText = sql })
                    {
                        AddNameParameter(command, _dbName.ToLower(CultureInfo.InvariantCulture));
                        command.ExecuteNonQuery();
                    }

                    return;
                }

                throw new DatabaseException("Invalid database type");
            }
        }

        static string GetConnectionStringFileLocation(string connectionString)
        {
            // Looks up the lower-case "data source" key in the parsed connection string and lets
            // DbBase turn its value into a file path; returns null when the key is absent.
            var key = "data source";
            if (ConnectionStringHelper.Get(connectionString).TryGetValue(key, out var dataSource))
            {
                return DbBase.GetSqliteDataSourceFileLocation(dataSource);
            }

            return null;
        }

        static void AddNameParameter(IDbCommand command, string name)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@name";
            parameter.Value = name;
            command.Parameters.Add(parameter);
        }

        static string QuoteIdentifier(string name)
        {
            // Doubles each closing bracket so the name can sit inside [ ]; for example, my]db is
            // emitted as [my]]db].
            return name.Replace("]", "]]");
        }
    }
}
