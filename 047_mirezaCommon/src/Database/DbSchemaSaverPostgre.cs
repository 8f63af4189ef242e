using System;
using System.Data;

namespace mireza.Common.Database
{
    /// <summary>
    /// PostgreSQL form of DbSchemaSaver: checks, creates and drops one database on the server the
    /// connection string names (connect to a maintenance database such as "postgres"). The name is
    /// passed as a parameter where PostgreSQL allows one; CREATE/DROP DATABASE take it as a quoted
    /// identifier. A PostgreSQL database keeps no local cache files.
    /// </summary>
    public class DbSchemaSaverPostgre<T, U>
        : IDbSchemaSaver
        where T : IDbConnection, new()
        where U : IDbCommand, new()
    {
        readonly string _dbName;
        readonly string _connectionString;
        readonly FolderContext _folderContext;

        static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("DbSchemaSaverPostgre");

        public DbSchemaSaverPostgre(string connectionString, string databaseName, FolderContext folderContext)
        {
            _dbName = databaseName;
            _connectionString = connectionString;
            _folderContext = folderContext;
        }

        public bool TestConnection()
        {
            using (var connection = new T { ConnectionString = _connectionString })
            {
                connection.Open();
            }

            return true;
        }

        public bool DatabaseExists()
        {
            using (var connection = new T { ConnectionString = _connectionString })
            using (var command = new U { Connection = connection, CommandText = "SELECT 1 FROM pg_database WHERE datname = @name" })
            {
                AddNameParameter(command);
                connection.Open();
                var result = command.ExecuteScalar();
                return result != null && result != DBNull.Value;
            }
        }

        public void CreateDatabase()
        {
            if (DatabaseExists())
            {
                return;
            }

            Logger.Info("Creating database {0}", _dbName);
            Execute("CREATE DATABASE " + QuoteIdentifier(_dbName));
        }

        public void RemoveDatabase(bool forceRemoteDbRemove)
        {
            // As DbSchemaSaver does for a server database, the database is dropped only when asked.
            if (!forceRemoteDbRemove)
            {
                return;
            }

            Logger.Info("Dropping database {0}", _dbName);
            using (var connection = new T { ConnectionString = _connectionString })
            using (var command = new U { Connection = connection, CommandText = "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @name AND pid <> pg_backend_pid()" })
            {
                AddNameParameter(command);
                connection.Open();
                command.ExecuteNonQuery();
            }

            Execute("DROP DATABASE IF EXISTS " + QuoteIdentifier(_dbName));
        }

        public void RemoveCacheFiles()
        {
        }

        void Execute(string sql)
        {
            using (var connection = new T { ConnectionString = _connectionString })
            using (var command = new U { Connection = connection, CommandText = sql })
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        void AddNameParameter(IDbCommand command)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "name";
            parameter.Value = _dbName;
            command.Parameters.Add(parameter);
        }

        static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
