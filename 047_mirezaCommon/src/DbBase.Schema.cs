using System.Data;
using mireza.Common.Database;

namespace mireza.Common
{
    /// <summary>
    /// The rest of DbBase: table names, column definitions, scalar queries and commands run inside
    /// a caller's transaction.
    /// </summary>
    public partial class DbBase
    {
        /// <summary>
        /// The column definition of a property, as CREATE TABLE and ALTER TABLE ADD take it.
        /// </summary>
        protected static string BuildFieldSchema(CmtPropertyInfo field, CmtDbType dbType, string tableName)
        {
            return field.BuildDatabaseFieldDefinition(dbType, tableName);
        }

        /// <summary>
        /// The names of the tables of the database (SQLite: sqlite_master; SQL Server: the base
        /// tables of INFORMATION_SCHEMA).
        /// </summary>
        protected List<string> GetTableNames()
        {
            var query = _dbType == CmtDbType.Sqlite
                ? DbQueries.Sqlite.TABLE_NAMES
                : "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'";
            var names = new List<string>();
            using (var connection = GetConnectionInternal())
            using (var command = _typeHelper.GetCommand(connection, query))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }

            return names;
        }

        /// <summary>
        /// Runs a query and gives its first column of the first row as T; no row or a database null
        /// gives default(T). Each parameter name gets an '@' when it has none.
        /// </summary>
        protected T ExecuteCustomQuery<T>(string query, Dictionary<string, object> parameters)
        {
            using (var connection = GetConnectionInternal())
            using (var command = _typeHelper.GetCommand(connection, query))
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        var name = parameter.Key.StartsWith("@", StringComparison.Ordinal) ? parameter.Key : "@" + parameter.Key;
                        command.Parameters.Add(_typeHelper.GetParameter(name, parameter.Value ?? DBNull.Value));
                    }
                }

                var value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return default(T);
                }

                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)(target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Runs a command without parameters on the caller's connection and transaction.
        /// </summary>
        protected int ExecuteCommand(IDbConnection connection, IDbTransaction transaction, string command)
        {
            return ExecuteCommand(connection, transaction, command, new List<IDbDataParameter>());
        }
    }
}
