/*
 * Adds stored-procedure helpers, typed to one entry class, on top of BaseQueryRepository. Each
 * helper wraps its work in the retry executer and opens a new connection per attempt through
 * OpenConnection. Each helper disposes the connection before returning, so results are fully read
 * first.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess;

namespace PoweredBy.DataAccess.Repositories
{
	public abstract class BaseRepository<TEntry> : BaseQueryRepository where TEntry : class
	{
		protected BaseRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
			: base(connectionFactory, retryExecuter)
		{
		}

		/// <summary>
		/// Returns null when the procedure returns no row, and throws when it returns more than
		/// one.
		/// </summary>
		protected TEntry Get(string sp, object parameters)
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				OpenConnection(dbConnection, sp);
				return dbConnection.Query<TEntry>(sp, parameters, null, buffered: true, null, CommandType.StoredProcedure).SingleOrDefault();
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Buffered, so the returned rows are already loaded when the connection closes.
		/// </summary>
		protected IEnumerable<TEntry> GetList(string sp, object parameters)
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				OpenConnection(dbConnection, sp);
				return dbConnection.Query<TEntry>(sp, parameters, null, buffered: true, null, CommandType.StoredProcedure);
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Dapper splits each row at the column named Id: earlier columns fill A, and the Id column
		/// and the columns after it fill B. A repeated A key makes ToDictionary throw.
		/// </summary>
		protected Dictionary<A, B> GetDictionary<A, B>(string sp, object parameters)
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				OpenConnection(dbConnection, sp);
				return dbConnection.Query(sp, (A p, B i) => new KeyValuePair<A, B>(p, i), parameters, null, buffered: true, "Id", null, CommandType.StoredProcedure).ToDictionary((KeyValuePair<A, B> b) => b.Key, (KeyValuePair<A, B> b) => b.Value);
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Failures are retried and then thrown to the caller.
		/// </summary>
		protected void Execute(string sp, object parameters = null)
		{
			string logInfo = QueryLogInfo(sp);
			_retryExecuter.Execute(delegate
			{
				using IDbConnection sqlConnection = _connectionFactory.CreateConnection();
				OpenConnection(sqlConnection, sp);
				sqlConnection.Execute(sp, parameters, null, null, CommandType.StoredProcedure);
			}, logInfo, useParallelism: false);
		}

		protected TEntry ExecuteQuerySingle(string sp, object parameters)
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				OpenConnection(dbConnection, sp);
				return dbConnection.Query<TEntry>(sp, parameters, null, buffered: true, null, CommandType.StoredProcedure).SingleOrDefault();
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Works like ExecuteQuerySingle, but the caller chooses the result type, so a procedure
		/// can return a value or a class other than TEntry. No row gives default(T).
		/// </summary>
		protected T ExecuteQuerySingleInternal<T>(string sp, object parameters)
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection dbConnection = _connectionFactory.CreateConnection();
				OpenConnection(dbConnection, sp);
				return dbConnection.Query<T>(sp, parameters, null, buffered: true, null, CommandType.StoredProcedure).SingleOrDefault();
			}, logInfo, null, useParallelism: false);
		}

		/// <summary>
		/// Returns the first column of the first row that the procedure yields.
		/// </summary>
		protected TValue ExecuteScalar<TValue>(string sp, object parameters)
		{
			string logInfo = QueryLogInfo(sp);
			return _retryExecuter.Execute(delegate
			{
				using IDbConnection sqlConnection = _connectionFactory.CreateConnection();
				OpenConnection(sqlConnection, sp);
				return sqlConnection.ExecuteScalar<TValue>(sp, parameters, null, null, CommandType.StoredProcedure);
			}, logInfo, null, useParallelism: false);
		}
	}
}
