/*
 * Generic base for repositories bound to one entry type, adding helpers that call a database
 * function by name on the factory's default connection only, inside the retry executer. Each
 * helper builds SQL with the inherited query builders and opens a fresh connection through the
 * retried OpenConnection. It then runs the query through Dapper and disposes the connection before
 * returning. The single-row helpers return default when no row comes back and throw when several
 * do.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// TEntry is restricted to reference types, so single-row helpers that return TEntry give null
    /// when no row matches.
    /// </summary>
    public abstract class BaseRepositoryPostgre<TEntry> : BaseQueryRepositoryPostgre
        where TEntry : class
    {
        protected BaseRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) 
            : base(connectionFactory, retryExecuter)
        {
        }

        /// <summary>
        /// Maps the rows of SELECT * FROM "f"(...) to TEntry; it builds and runs the same query as
        /// ExecuteQuerySingle.
        /// </summary>
        protected TEntry Get(string functionName, object parameters)
        {
            return this._retryExecuter.Execute(
                () =>
                    {
                        string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                        using (IDbConnection connection = this._connectionFactory.CreateConnection())
                        {
                            this.OpenConnection(connection, query);

                            return connection.Query<TEntry>(query, parameters).SingleOrDefault();
                        }
                    },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Overloads the inherited GetList&lt;T&gt; with the type fixed to TEntry; Dapper buffers
        /// the rows, so they stay readable after the connection is disposed.
        /// </summary>
        protected IEnumerable<TEntry> GetList(string functionName, object parameters)
        {
            return this._retryExecuter.Execute(
                () =>
                {
                    string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        return connection.Query<TEntry>(query, parameters);
                    }
                },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Dapper splits each row into an A and a B at its default split column, Id, and pairs
        /// them. ToDictionary throws if two rows share a key or a key is null.
        /// </summary>
        protected Dictionary<A, B> GetDictionary<A, B>(string functionName, object parameters)
        {
            return this._retryExecuter.Execute(
                () =>
                {
                    string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        return connection.Query<A, B, KeyValuePair<A, B>>(
                                query,
                                (A id, B resource) => new KeyValuePair<A, B>(id, resource),
                                parameters).ToDictionary(b => b.Key, b => b.Value);
                    }
                },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Uses the scalar call form SELECT "f"(...), and the affected-row value from Execute is
        /// discarded.
        /// </summary>
        protected void Execute(string functionName, object parameters)
        {
            this._retryExecuter.Execute(
                () =>
                {
                    string query = QueryToExecuteFunction(functionName, parameters);
                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        connection.Execute(query, parameters);
                    }
                },
                ExecuteLogInfo(functionName));
        }

        protected TEntry ExecuteQuerySingle(string functionName, object parameters)
        {
            return this._retryExecuter.Execute(
                () =>
                {
                    string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        return connection.Query<TEntry>(query, parameters).SingleOrDefault();
                    }
                },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Same query and row rules as ExecuteQuerySingle, but the caller chooses the result type.
        /// </summary>
        protected T ExecuteQuerySingleInternal<T>(string functionName, object parameters)
        {
            return this._retryExecuter.Execute(
                () =>
                    {
                        string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                        using (IDbConnection connection = this._connectionFactory.CreateConnection())
                        {
                            this.OpenConnection(connection, query);

                            return connection.Query<T>(query, parameters).SingleOrDefault();
                        }
                    },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Returns the first column of the first row of SELECT * FROM "f"(...), or default(TValue)
        /// when no row is returned.
        /// </summary>
        protected TValue ExecuteScalar<TValue>(string functionName, object parameters)
        {
            return this._retryExecuter.Execute(
                () =>
                    {
                        string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                        using (IDbConnection connection = this._connectionFactory.CreateConnection())
                        {
                            this.OpenConnection(connection, query);

                            return connection.ExecuteScalar<TValue>(query, parameters);
                        }
                    },
                ExecuteLogInfo(functionName));
        }
    }
}
