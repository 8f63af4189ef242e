/*
 * Provides the shared query helpers for repositories. Each helper runs inside the injected retry
 * executer and opens its own connection on every attempt. When a database name is given, the
 * helper switches to that database first. If the switch fails, the helper skips the query and
 * returns nothing or the default value instead of failing. Subclasses may override ChangeDataBase
 * to map the given name to another database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess;

namespace PoweredBy.DataAccess.Repositories
{
	public abstract class BaseQueryRepository
	{
		protected readonly IConnectionFactory _connectionFactory;

		protected readonly IRetryExecuter _retryExecuter;

		protected BaseQueryRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
		{
			if (connectionFactory == null)
			{
				throw new ArgumentNullException("connectionFactory");
			}
			if (retryExecuter == null)
			{
				throw new ArgumentNullException("retryExecuter");
			}
			_connectionFactory = connectionFactory;
			_retryExecuter = retryExecuter;
		}

		/// <summary>
		/// Calls ChangeDataBase whenever a name is given and passes throwOnError false to the retry
		/// executer. Any rows the query returns are discarded.
		/// </summary>
		protected virtual void ExecuteQuery(string query, string databaseName = null, object parameters = null, CommandType? commandType = null)
		{
			string logInfo = QueryLogInfo(query);
			_retryExecuter.Execute(delegate
			{
				using IDbConnection connection = _connectionFactory.CreateConnection();
				OpenConnection(connection, query);
				if (!string.IsNullOrEmpty(databaseName) && !ChangeDataBase(connection, databaseName))
				{
					return;
				}
				connection.Query(query, parameters, null, buffered: true, null, commandType);
			}, logInfo, useParallelism: false, throwOnError: false);
		}

		/// <summary>
		/// Only the first result set is read. Returns null when the requested database cannot be
		/// selected. No switch is made when the connection is already on that database.
		/// </summary>
		protected virtual IList<T> ExecuteListQueryInternal<T>(string query, string applicationName = null, object parameters = null, CommandType? commandType = null)
		{
			string logInfo = QueryLogInfo(query);
			return _retryExecuter.Execute(delegate
			{
				// A null parameters value is replaced by an empty object before the query runs.
				if (parameters == null)
				{
					parameters = new
					{
					};
				}
				using IDbConnection connection = _connectionFactory.CreateConnection();
				OpenConnection(connection, query);
				if (!string.IsNullOrEmpty(applicationName) && connection.Database != applicationName && !ChangeDataBase(connection, applicationName))
				{
					return null;
				}
				using (SqlMapper.GridReader gridReader = connection.QueryMultiple(query, parameters, null, null, commandType))
				{
					return gridReader.Read<T>().ToList();
				}
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Opens the connection directly rather than through OpenConnection. Returns default(T)
		/// when the database cannot be selected.
		/// </summary>
		protected T ExecuteScalarQueryInternal<T>(string query, string applicationName = null, object parameters = null)
		{
			string logInfo = QueryLogInfo(query);
			return _retryExecuter.Execute(delegate
			{
				if (parameters == null)
				{
					parameters = new
					{
					};
				}
				using (IDbConnection dbConnection = _connectionFactory.CreateConnection())
				{
					dbConnection.Open();
					if (string.IsNullOrEmpty(applicationName) || dbConnection.Database == applicationName || ChangeDataBase(dbConnection, applicationName))
					{
						return dbConnection.ExecuteScalar<T>(query, parameters);
					}
					return default(T);
				}
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// An empty result gives default(T), for example false for bool. More than one row makes
		/// Single throw.
		/// </summary>
		protected T ExecuteSingleQueryInternal<T>(string query, string applicationName = null, object parameters = null, CommandType commandType = CommandType.Text)
		{
			string logInfo = QueryLogInfo(query);
			return _retryExecuter.Execute(delegate
			{
				if (parameters == null)
				{
					parameters = new
					{
					};
				}
				using (IDbConnection dbConnection = _connectionFactory.CreateConnection())
				{
					dbConnection.Open();
					if (!string.IsNullOrEmpty(applicationName) && dbConnection.Database != applicationName && !ChangeDataBase(dbConnection, applicationName))
					{
						return default(T);
					}
					List<T> rows = dbConnection.Query<T>(query, parameters, null, buffered: true, null, commandType).ToList();
					if (rows.Any())
					{
						return rows.Single();
					}
					return default(T);
				}
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Returns true only after the factory reports that the database exists and the switch
		/// succeeds. A missing database or a SqlException gives false.
		/// </summary>
		protected virtual bool ChangeDataBase(IDbConnection connection, string database)
		{
			try
			{
				if (_connectionFactory.IsDatabaseExists(database))
				{
					connection.ChangeDatabase(database);
					return true;
				}
				return false;
			}
			catch (SqlException)
			{
				return false;
			}
		}

		/// <summary>
		/// Each Open attempt is retried by the executer with throwOnError false.
		/// </summary>
		protected void OpenConnection(IDbConnection connection, string query)
		{
			_retryExecuter.Execute(delegate
			{
				connection.Open();
			}, QueryLogInfo(query), useParallelism: false, throwOnError: false);
		}

		protected string QueryLogInfo(string query)
		{
			return $"Execute query: {query}.";
		}

		/// <summary>
		/// Runs a stored procedure. Buffered reading loads all rows before the connection is
		/// disposed, so the caller can enumerate the result afterwards.
		/// </summary>
		protected IEnumerable<T> GetList<T>(string sp, object parameters = null) where T : class
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				OpenConnection(dbConnection, sp);
				return dbConnection.Query<T>(sp, parameters, null, buffered: true, null, CommandType.StoredProcedure);
			}, logInfo, null, useParallelism: false);
		}
	}
}
