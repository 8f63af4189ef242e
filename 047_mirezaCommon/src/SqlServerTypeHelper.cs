/*
 * Creates SQL Server commands, connections and parameters behind the IDbTypeHelper interface, so
 * calling code can stay provider-neutral.
 */
using System.Data;
using System.Data.SqlClient;


namespace mireza.Common
{
    public class SqlServerTypeHelper : IDbTypeHelper
    {
        public IDbCommand GetCommand()
        {
            return new SqlCommand();
        }

        /// <summary>
        /// The connection is only attached, not opened; the transaction defaults to null, which
        /// means no transaction.
        /// </summary>
        public IDbCommand GetCommand(IDbConnection connection, string commandText,
            IDbTransaction transaction = null)
        {
            IDbCommand command = new SqlCommand();
            command.CommandText = commandText;
            command.Connection = connection;
            command.Transaction = transaction;
            return command;
        }

        public IDbConnection GetConnection()
        {
            return new SqlConnection();
        }

        public IDbConnection GetConnection(string connectionString)
        {
            // Only creates the connection object; the caller opens and disposes it.
            return new SqlConnection(connectionString);
        }

        public IDbDataParameter GetParameter()
        {
            return new SqlParameter();
        }

        /// <summary>
        /// Only the name and direction are set; type and size stay at SqlParameter defaults until
        /// set by the caller.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
        {
            var parameter = new SqlParameter();
            parameter.ParameterName = parameterName;
            parameter.Direction = direction;
            return parameter;
        }

        /// <summary>
        /// SqlParameter infers the database type from the value. SQL NULL needs DBNull.Value,
        /// because a null Value counts as not supplied.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, object value)
        {
            var parameter = new SqlParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value;
            return parameter;
        }
    }
}
