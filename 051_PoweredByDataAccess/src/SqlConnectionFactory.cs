/*
 * Creates SQL Server connections from one stored connection string, taken from the configured
 * entry named sql or from the caller, and answers catalog questions about databases and tables.
 * Each check opens and disposes a fresh connection from CreateConnection. IsTableExists calls
 * IsDatabaseExists first, so a missing database returns false instead of failing the three-part
 * query.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace PoweredBy.DataAccess
{
    public class SqlConnectionFactory : IConnectionFactory
    {
        private SqlConnectionStringBuilder _connectionStringBuilder;
        public SqlConnectionFactory()
        {
            // Throws NullReferenceException when no connection string named sql is configured.
            _connectionStringBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["sql"].ConnectionString);
        }

        public SqlConnectionFactory(string connectionString)
        {
            _connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
        }

        public DatabaseProvider DatabaseProvider
        {
            get { return DatabaseProvider.MSSQL; }
        }

        public int ConnectionTimeout
        {
            // ConnectTimeout is in seconds, either read from the string or defaulting to 15.
            get { return _connectionStringBuilder.ConnectTimeout; }
        }

        public IDbConnection CreateConnection()
        {
            return new SqlConnection(_connectionStringBuilder.ConnectionString);
        }

        public bool IsDatabaseExists(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentException("Parameter 'databaseName' is null or empty");
            }

            var query = "SELECT COUNT(*) FROM [master].[sys].[sysdatabases] WHERE [name]=@DatabaseName";
            using (var connection = CreateConnection())
            {
                connection.Open();
                // SingleOrDefault gives 0 when no row comes back, so only a positive count means
                // the database exists.
                return connection.Query<int>(query, new { DatabaseName = databaseName }).SingleOrDefault() > 0;
            }
        }

        public bool IsTableExists(string databaseName, string tableName)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentException("Parameter 'databaseName' is null or empty");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentException("Parameter 'tableName' is null or empty");
            }

            if (!IsDatabaseExists(databaseName))
            {
                return false;
            }

            // A database name cannot be a parameter in a three-part name, so it is bracket-quoted
            // with every ] doubled; a]b becomes [a]]b]. The table name stays a parameter.
            var query = $"SELECT COUNT(*) FROM [{databaseName.Replace("]", "]]")}].[information_schema].[tables] WHERE [table_name]=@TableName";
            using (var connection = CreateConnection())
            {
                connection.Open();
                return connection.Query<int>(query, new { TableName = tableName }).SingleOrDefault() > 0;
            }
        }

        public string BuildConnectionStringForDatabase(string database)
        {
            // Copies the stored string and changes only InitialCatalog, so the factory's own
            // string is left unchanged.
            var connectionString = new SqlConnectionStringBuilder(_connectionStringBuilder.ConnectionString) { InitialCatalog = database };
            return connectionString.ConnectionString;
        }

        public string ConnectionString
        {
            get { return _connectionStringBuilder.ConnectionString; }
        }
    }
}
