/*
 * Keeps one Npgsql connection string builder, filled from the provider or a raw string, and
 * creates new connections from it. BuildConnectionStringForDatabase copies that string with only
 * the database name replaced. The existence checks use it to reach the "postgres" database when
 * looking up databases and the named database when looking up tables.
 */
using System;
using System.Data;
using System.Data.Common;
using mireza.Common;
using Dapper;
using Npgsql;

namespace PoweredBy.DataAccess
{
	/// <summary>
	/// Creates Npgsql connections from one connection string; the existence checks open a fresh
	/// connection each call.
	/// </summary>
	public class PostgreConnectionFactory : IConnectionFactory
	{
		/// <summary>
		/// Set once in a constructor; ConnectionString, ConnectionTimeout and every created
		/// connection read from it.
		/// </summary>
		private NpgsqlConnectionStringBuilder _connectionStringBuilder;
		private const int DEFAULT_CONNECTION_TIMEOUT = 120;

		public PostgreConnectionFactory(IConnectionStringProvider connectionStringProvider)
		{
			ThrowIf.Argument.IsNull(connectionStringProvider, nameof(connectionStringProvider));
			if (connectionStringProvider == null) throw new System.ArgumentNullException(nameof(connectionStringProvider));
			_connectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionStringProvider.GetConnectionString());
		}

		public PostgreConnectionFactory(string connectionString)
		{
			ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
			_connectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString);
		}

		public DatabaseProvider DatabaseProvider
		{
			get { return DatabaseProvider.Postgre; }
		}

		public string ConnectionString
		{
			get { return _connectionStringBuilder.ConnectionString; }
		}

		public int ConnectionTimeout
		{
			// Npgsql's Timeout is the number of seconds to wait while establishing a connection.
			get { return _connectionStringBuilder.Timeout; }
		}

		public IDbConnection CreateConnection()
		{
			// The connection is returned unopened; the caller opens and disposes it.
			NpgsqlConnection connection = new NpgsqlConnection(_connectionStringBuilder.ConnectionString);
			return connection;
		}

		public string BuildConnectionStringForDatabase(string database)
		{
			// Works on a copy so the shared builder keeps its database; for example
			// "Host=h;Database=app" with "postgres" yields a string with Database=postgres and the
			// same host.
			var builder = new NpgsqlConnectionStringBuilder(this._connectionStringBuilder.ConnectionString)
			{
				Database = database
			};
			return builder.ConnectionString;
		}

		/// <summary>
		/// Connects to the "postgres" maintenance database, so a missing database makes the query
		/// return false.
		/// </summary>
		public bool IsDatabaseExists(string databaseName)
		{
			ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));
			using var connection = new NpgsqlConnection(this.BuildConnectionStringForDatabase("postgres"));
			connection.Open();

			const string sql = "SELECT EXISTS (SELECT 1 FROM pg_database WHERE datname = @DatabaseName);";

			// EXISTS always yields exactly one row, so the result is true or false and never the
			// default.
			return connection.QueryFirstOrDefault<bool>(sql, new { DatabaseName = databaseName });
		}

		public bool IsTableExists(string databaseName, string tableName)
		{
			ThrowIf.Argument.IsEmpty(databaseName, nameof(databaseName));
			ThrowIf.Argument.IsEmpty(tableName, nameof(tableName));
			using var connection = new NpgsqlConnection(this.BuildConnectionStringForDatabase(databaseName));
			connection.Open();

			// Only tables in the public schema count, and the name is compared with pg_tables
			// exactly as stored, so case matters.
			const string sql = "SELECT EXISTS (SELECT 1 FROM pg_tables WHERE schemaname = 'public' AND tablename = @TableName);";

			return connection.ExecuteScalar<bool>(sql, new { TableName = tableName });
		}

		private static NpgsqlConnectionStringBuilder GetConnectionStringBuilder(string connectionString)
		{
			var connectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString);
			if (connectionStringBuilder.Timeout < DEFAULT_CONNECTION_TIMEOUT)
			{
				connectionStringBuilder.Timeout = DEFAULT_CONNECTION_TIMEOUT;
			}

			return connectionStringBuilder;
		}
	}
}
