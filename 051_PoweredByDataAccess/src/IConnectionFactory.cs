/*
 * Creates connections and reports the connection string, provider and timeout; also checks whether
 * a database or table exists and builds per-database connection strings.
 */
using System.Data;

namespace PoweredBy.DataAccess
{
    public interface IConnectionFactory
    {
        IDbConnection CreateConnection();

        bool IsDatabaseExists(string databaseName);

        bool IsTableExists(string databaseName, string tableName);

        string ConnectionString { get; }

        mireza.Common.DatabaseProvider DatabaseProvider { get; }

        int ConnectionTimeout { get;  }

        string BuildConnectionStringForDatabase(string database);
    }
}
