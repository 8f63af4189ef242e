/*
 * Implements IDbTypeHelper for SQLite by creating new System.Data.SQLite commands, connections and
 * parameters and returning them as ADO.NET interfaces. It matches the SQL Server helper call for
 * call, so either can serve the same caller.
 */
using System.Data;
using System.Data.SQLite;

namespace mireza.Common
{
	public class SqliteTypeHelper : IDbTypeHelper
	{
		public SqliteTypeHelper()
		{
		}

		public IDbCommand GetCommand()
		{
			return new SQLiteCommand();
		}

		public IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction transaction = null)
		{
			// Connection and transaction are assigned after creation; with the default null
			// transaction, the command runs outside any transaction.
			IDbCommand sQLiteCommand = new SQLiteCommand()
			{
				CommandText = commandText
			};
			sQLiteCommand.Connection = connection;
			sQLiteCommand.Transaction = transaction;
			return sQLiteCommand;
		}

		public IDbConnection GetConnection()
		{
			return new SQLiteConnection();
		}

		public IDbConnection GetConnection(string connectionString)
		{
			return new SQLiteConnection(connectionString);
		}

		public IDbDataParameter GetParameter()
		{
			return new SQLiteParameter();
		}

		public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
		{
			SQLiteParameter sQLiteParameter = new SQLiteParameter()
			{
				ParameterName = parameterName,
				Direction = direction
			};
			return sQLiteParameter;
		}

		/// <summary>
		/// Only the name and value are set, so SQLiteParameter works out the type from the value it
		/// is given.
		/// </summary>
		public IDbDataParameter GetParameter(string parameterName, object value)
		{
			SQLiteParameter sQLiteParameter = new SQLiteParameter()
			{
				ParameterName = parameterName,
				Value = value
			};
			return sQLiteParameter;
		}
	}
}
