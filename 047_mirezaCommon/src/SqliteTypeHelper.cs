/*
 * Creates System.Data.SQLite commands, connections and parameters behind the IDbTypeHelper
 * interface, mirroring the SQL Server helper so callers can switch providers.
 */
using System.Data;
using System.Data.SQLite;

namespace mireza.Common
{
    public class SqliteTypeHelper : IDbTypeHelper
    {
        public IDbCommand GetCommand()
        {
            return new SQLiteCommand();
        }

        /// <summary>
        /// The connection is attached but not opened, and a null transaction leaves the command
        /// outside any transaction.
        /// </summary>
        public IDbCommand GetCommand(IDbConnection connection, string commandText,
            IDbTransaction transaction = null)
        {
            IDbCommand command = new SQLiteCommand();
            command.CommandText = commandText;
            command.Connection = connection;
            command.Transaction = transaction;
            return command;
        }

        public IDbConnection GetConnection()
        {
            return new SQLiteConnection();
        }

        public IDbConnection GetConnection(string connectionString)
        {
            // The connection string must follow SQLite's format; the connection is created closed
            // and must be opened by the caller.
            return new SQLiteConnection(connectionString);
        }

        public IDbDataParameter GetParameter()
        {
            return new SQLiteParameter();
        }

        /// <summary>
        /// Only the name and direction are set; the value and type are left for the caller.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
        {
            var parameter = new SQLiteParameter();
            parameter.ParameterName = parameterName;
            parameter.Direction = direction;
            return parameter;
        }

        /// <summary>
        /// The database type is inferred from the value given.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, object value)
        {
            var parameter = new SQLiteParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value;
            return parameter;
        }
    }
}
