/*
 * Implements IDbTypeHelper for SQL Server by creating new SqlClient commands, connections and
 * parameters and returning them as ADO.NET interfaces. Callers can then switch providers by
 * choosing a different helper.
 */
using System.Data;
using System.Data.SqlClient;

namespace mireza.Common
{
	public class SqlServerTypeHelper : IDbTypeHelper
	{
		public SqlServerTypeHelper()
		{
		}

		public IDbCommand GetCommand()
		{
			return new SqlCommand();
		}

		public IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction transaction = null)
		{
			// Connection and transaction are set after construction; a null transaction leaves the
			// command outside any transaction.
			IDbCommand sqlCommand = new SqlCommand()
			{
				CommandText = commandText
			};
			sqlCommand.Connection = connection;
			sqlCommand.Transaction = transaction;
			return sqlCommand;
		}

		public IDbConnection GetConnection()
		{
			return new SqlConnection();
		}

		public IDbConnection GetConnection(string connectionString)
		{
			return new SqlConnection(connectionString);
		}

		public IDbDataParameter GetParameter()
		{
			return new SqlParameter();
		}

		public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
		{
			SqlParameter sqlParameter = new SqlParameter()
			{
				ParameterName = parameterName,
				Direction = direction
			};
			return sqlParameter;
		}

		/// <summary>
		/// Only the name and value are set, so SqlParameter infers the database type from the
		/// value.
		/// </summary>
		public IDbDataParameter GetParameter(string parameterName, object value)
		{
			SqlParameter sqlParameter = new SqlParameter()
			{
				ParameterName = parameterName,
				Value = value
			};
			return sqlParameter;
		}
	}
}
