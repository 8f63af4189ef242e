/*
 * Base for PostgreSQL repositories that call database functions and raw SQL through Dapper, with
 * each call wrapped in the injected retry executer. Helpers turn a function name and a parameter
 * object into a SELECT with @-placeholders. They then pick either the factory's default connection
 * or one rebuilt for a named database, open it through a nested retry, run the query and dispose
 * the connection. A named database is lowercased first; if the factory reports it missing, the
 * call runs nothing and returns null or default. A static constructor also registers a Dapper
 * handler that stores LinkParserStatistics as jsonb.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Dapper;
using Npgsql;
using PoweredBy.Common.Functionality;
using System.Data.Common;
using mireza.Common;
using mireza.Migration.Core.TotalStats;
using Newtonsoft.Json;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Subclasses reach the database only through the two protected fields and the protected
    /// helpers below.
    /// </summary>
    public abstract class BaseQueryRepositoryPostgre
    {
        protected readonly IConnectionFactory _connectionFactory;
        protected readonly IRetryExecuter _retryExecuter;
        /// <summary>
        /// Shared by all instances; the two query builders write every generated SQL string to it
        /// at Trace level.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("BaseQueryRepositoryPostgre");

        /// <summary>
        /// Runs once, before the first instance or static member of this class is used, so the
        /// handler is in Dapper's global type map before any query here reads or writes
        /// LinkParserStatistics; the registration affects every Dapper call in the process, not
        /// only these repositories.
        /// </summary>
        static BaseQueryRepositoryPostgre()
        {
            // Register Dapper type handler for LinkParserStatistics
            // This will handle reading JSON strings from PostgreSQL and converting to LinkParserStatistics
            // Dapper will automatically use this handler when it encounters LinkParserStatistics type
            SqlMapper.AddTypeHandler(new LinkParserStatisticsTypeHandler());
        }

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        protected BaseQueryRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        {
            if (connectionFactory == null)
            {
                throw new ArgumentNullException(nameof(connectionFactory));
            }

            if (retryExecuter == null)
            {
                throw new ArgumentNullException(nameof(retryExecuter));
            }

            _connectionFactory = connectionFactory;
            _retryExecuter = retryExecuter;
        }

        /// <summary>
        /// Executes the function.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="parameters">The parameters.</param>
        protected virtual void ExecuteFunction(string functionName, object parameters = null)
        {
            // An empty string, like null, survives NormalizeDatabaseName as an empty value, so
            // this overload always runs on the factory's default connection.
            ExecuteFunction(functionName, string.Empty, parameters);
        }

        /// <summary>
        /// Executes the function.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="parameters">The parameters.</param>
        protected virtual void ExecuteFunction(string functionName, string databaseName = null, object parameters = null)
        {
            // Query building and the database check sit inside the retried delegate, so a retry
            // repeats the existence check and opens a new connection. The function's result is
            // read and discarded, and when a named database does not exist nothing runs and no
            // error is raised.
            _retryExecuter.Execute(
                () =>
                {
                    // For function purge and new { id = 5 } this gives SELECT "purge"(@id), whose
                    // placeholder Dapper binds from the same object.
                    string query = QueryToExecuteFunction(functionName, parameters);
                    string normalizedDatabaseName = NormalizeDatabaseName(databaseName);

                    if (!string.IsNullOrEmpty(normalizedDatabaseName))
                    {
                        if (_connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                        {
                            using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                            {
                                // The query text is only the log label for the retried Open call.
                                OpenConnection(connection, query);
                                connection.Query(query, parameters);
                            }
                        }
                    }
                    else
                    {
                        using (IDbConnection connection = _connectionFactory.CreateConnection())
                        {
                            OpenConnection(connection, query);
                            connection.Query(query, parameters);
                        }
                    }
                },
                ExecuteLogInfo(functionName));
        }

        protected virtual IList<T> ExecuteListFunctionInternal<T>(string functionName, object parameters = null)
        {
            // The empty application name routes to the default connection, as in ExecuteFunction.
            return ExecuteListFunctionInternal<T>(functionName, string.Empty, parameters);
        }

        protected virtual IList<T> ExecuteListFunctionInternal<T>(
            string functionName,
            string applicationName = null,
            object parameters = null)
        {
            // Returns null, not an empty list, when a named database is missing, because result
            // keeps its initial value; otherwise all rows are copied into a list before the
            // connection is disposed.
            return this._retryExecuter.Execute(() =>
                                {
                                    List<T> result = null;

                                    // A null parameter object is replaced by an empty anonymous
                                    // one, which ParametersForQuery turns into no placeholders,
                                    // giving SELECT * FROM "f"(). The assignment changes the
                                    // captured variable, so later retries see the empty object
                                    // too.
                                    if (parameters == null)
                                    {
                                        parameters = new { };
                                    }

                                    string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                                    var normalizedDatabaseName = NormalizeDatabaseName(applicationName);

                                    if (!string.IsNullOrEmpty(normalizedDatabaseName))
                                    {
                                        if (this._connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                                        {
                                            using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                                            {
                                                OpenConnection(connection, query);
                                                result = connection.Query<T>(query, parameters).ToList();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        using (IDbConnection connection = this._connectionFactory.CreateConnection())
                                        {
                                            OpenConnection(connection, query);
                                            result = connection.Query<T>(query, parameters).ToList();
                                        }
                                    }

                                    return result;
                                },
                                ExecuteLogInfo(functionName));
        }

        protected T ExecuteScalarFunctionInternal<T>(string functionName, object parameters = null)
        {
            return this.ExecuteScalarFunctionInternal<T>(functionName, string.Empty, parameters);
        }

        protected T ExecuteScalarFunctionInternal<T>(
            string functionName,
            string applicationName = null,
            object parameters = null)
        {
            // ExecuteScalar reads the first column of the first row. A missing named database
            // leaves result at default(T), such as 0 for int or null for a reference type.
            return this._retryExecuter.Execute(
                () =>
                    {
                        T result = default(T);

                        if (parameters == null)
                        {
                            parameters = new { };
                        }

                        string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                        var normalizedDatabaseName = NormalizeDatabaseName(applicationName);

                        if (!string.IsNullOrEmpty(normalizedDatabaseName))
                        {
                            if (this._connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                            {
                                using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                                {
                                    OpenConnection(connection, query);
                                    result = connection.ExecuteScalar<T>(query, parameters);
                                }
                            }
                        }
                        else
                        {
                            using (IDbConnection connection = this._connectionFactory.CreateConnection())
                            {
                                OpenConnection(connection, query);
                                result = connection.ExecuteScalar<T>(query, parameters);
                            }
                        }

                        return result;
                    },
                ExecuteLogInfo(functionName));
        }

        protected T ExecuteSingleFunctionInternal<T>(string functionName, object parameters = null)
        {
            return this.ExecuteSingleFunctionInternal<T>(functionName, string.Empty, parameters);
        }

        protected T ExecuteSingleFunctionInternal<T>(
            string functionName,
            string applicationName = null,
            object parameters = null)
        {
            // Zero rows give default(T) and one row gives that row. More than one row makes Single
            // throw InvalidOperationException, which reaches the retry executer like any other
            // failure.
            return this._retryExecuter.Execute(
                () =>
                    {
                        if (parameters == null)
                        {
                            parameters = new { };
                        }

                        string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                        var normalizedDatabaseName = NormalizeDatabaseName(applicationName);

                        if (!string.IsNullOrEmpty(normalizedDatabaseName))
                        {
                            if (this._connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                            {
                                // This branch does not call OpenConnection; Dapper opens a closed
                                // connection itself for the query and closes it afterwards, so
                                // here the open is not retried separately.
                                using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                                {
                                    var queryResult = connection.Query<T>(query, parameters).ToList();

                                    if (queryResult.Any())
                                    {
                                        return queryResult.Single();
                                    }

                                    return default(T);
                                }
                            }

                            // A named database that does not exist yields default(T) without
                            // running the query.
                            return default(T);
                        }

                        using (IDbConnection connection = this._connectionFactory.CreateConnection())
                        {
                            OpenConnection(connection, query);

                            var queryResult = connection.Query<T>(query, parameters).ToList();

                            if (queryResult.Any())
                            {
                                return queryResult.Single();
                            }

                            return default(T);
                        }
                    },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Copies the factory's connection string and replaces only the Database key with the
        /// lowercased name, so host, credentials and other settings stay as they are; for "Tenant1"
        /// the database becomes tenant1. The connection is returned closed, and the caller must
        /// dispose it.
        /// </summary>
        protected IDbConnection GetConnectionForDataBase(string database)
        {
            DbConnectionStringBuilder connectionStringBuilder = new NpgsqlConnectionStringBuilder(this._connectionFactory.ConnectionString)
                {
                    Database = NormalizeDatabaseName(database)
                };
            var connectionForDataBase = new NpgsqlConnection(connectionStringBuilder.ConnectionString);

            return connectionForDataBase;
        }

        /// <summary>
        /// Same rewrite as GetConnectionForDataBase, but returns only the connection string and
        /// creates no connection.
        /// </summary>
        protected string GetConnectionStringForDatabase(string database)
        {
            DbConnectionStringBuilder connectionStringBuilder = new NpgsqlConnectionStringBuilder(this._connectionFactory.ConnectionString)
            {
                Database = NormalizeDatabaseName(database)
            };

            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Opens inside its own retry, so a failed open is retried here before the outer retry
        /// around the whole query comes into play. The second argument is used only for the log
        /// label, and callers pass the SQL text.
        /// </summary>
        protected void OpenConnection(IDbConnection connection, string functionName)
        {
            this._retryExecuter.Execute(
                () =>
                    {
                        connection.Open();
                    },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Label handed to every retry call, for example "Execute query: GetUsers."; some callers
        /// pass full SQL instead of a function name.
        /// </summary>
        protected string ExecuteLogInfo(string functionName)
        {
            return $"Execute query: {functionName}.";
        }

        /// <summary>
        /// Runs on the default connection only. Dapper's Query buffers rows by default, so the
        /// sequence is filled before the using block disposes the connection.
        /// </summary>
        protected IEnumerable<T> GetList<T>(string functionName, object parameters = null) where T : class
        {
            return this._retryExecuter.Execute(
                () =>
                {
                    string query = QueryToExecuteFunctionWithReturnedValue(functionName, parameters);
                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        return connection.Query<T>(query, parameters);
                    }
                },
                ExecuteLogInfo(functionName));
        }

        /// <summary>
        /// Runs raw SQL rather than a function. SingleOrDefault gives default(T) for no row and
        /// throws for more than one. As in ExecuteSingleFunctionInternal, the named-database branch
        /// leaves opening to Dapper.
        /// </summary>
        protected T ExecuteQuerySingle<T>(string query, object parameters = null, string database = null)
        {
            return this._retryExecuter.Execute(
                () =>
                {
                    var normalizedDatabaseName = NormalizeDatabaseName(database);

                    if (!string.IsNullOrEmpty(normalizedDatabaseName))
                    {
                        if (this._connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                        {
                            using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                            {
                                return connection.Query<T>(query, parameters).SingleOrDefault();
                            }
                        }

                        return default(T);
                    }

                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        return connection.Query<T>(query, parameters).SingleOrDefault();
                    }
                },
                ExecuteLogInfo(query));
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <typeparam name="T">obj type</typeparam>
        /// <param name="query">The query.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="database">The database name where the query will be run. If null the query will be executed to default database</param>
        protected List<T> ExecuteQuery<T>(string query, object parameters = null, string database = null)
        {
            // Returns null for a missing named database but an empty list when the query finds no
            // rows, so callers must handle both.
            return this._retryExecuter.Execute(
                () =>
                {
                    var normalizedDatabaseName = NormalizeDatabaseName(database);

                    if (!string.IsNullOrEmpty(normalizedDatabaseName))
                    {
                        if (this._connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                        {
                            using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                            {
                                return connection.Query<T>(query, parameters).ToList();
                            }
                        }

                        return null;
                    }

                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        return connection.Query<T>(query, parameters).ToList();
                    }
                },
                ExecuteLogInfo(query));
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="parameters">The parameters.</param>
        protected void ExecuteQuery(string query, object parameters)
        {
            // Always uses the default connection; the affected-row count that Execute returns is
            // discarded.
            this._retryExecuter.Execute(
                () =>
                {
                    using (IDbConnection connection = this._connectionFactory.CreateConnection())
                    {
                        this.OpenConnection(connection, query);

                        connection.Execute(query, parameters);
                    }
                },
                ExecuteLogInfo(query));
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="database">The database name where the query will be run.</param>
        protected void ExecuteQueryForDatabase(string query, string database)
        {
            // Passes null parameters, which Dapper treats as a query without parameters.
            this.ExecuteQueryForDatabase(query, database, null);
        }

        protected void ExecuteQueryForDatabase(string query, string database, object parameters)
        {
            this._retryExecuter.Execute(
                () =>
                {
                    // This helper does not test for an empty name first, so it always asks the
                    // factory whether the database exists and skips the statement without error
                    // when it does not.
                    var normalizedDatabaseName = NormalizeDatabaseName(database);
                    if (this._connectionFactory.IsDatabaseExists(normalizedDatabaseName))
                    {
                        using (IDbConnection connection = GetConnectionForDataBase(normalizedDatabaseName))
                        {
                            this.OpenConnection(connection, query);

                            connection.Execute(query, parameters);
                        }
                    }
                },
                ExecuteLogInfo(query));
        }

        /// <summary>
        /// Calls a stored procedure that returns two refcursor names through the output parameters
        /// ref1 and ref2. The first cursor holds the page rows mapped to I, and the second a single
        /// count value mapped to T. Each public property of parameters is sent as p_&lt;Name&gt;,
        /// so new { page = 2 } becomes p_page = 2; parameters must not be null, because its type is
        /// read by reflection.
        /// </summary>
        protected (List<I> Data, T TotalCount) GetPagedResult<I, T>(
            string storedProcedureName,
            object parameters)
        {
            return _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, storedProcedureName);

                    // Wrap all queries in a single transaction
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        // PostgreSQL refcursors stay open only inside the transaction that created
                        // them, so the procedure call and both FETCH statements must run on this
                        // connection under the transaction begun above.
                        var dynamicParameters = new DynamicParameters();
                        var parametersProperty = parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList();

                        foreach (var property in parametersProperty)
                        {
                            dynamicParameters.Add("p_" + property.Name, property.GetValue(parameters));
                        }

                        dynamicParameters.Add("ref1", dbType: null, direction: ParameterDirection.Output);
                        dynamicParameters.Add("ref2", dbType: null, direction: ParameterDirection.Output);

                        // The procedure name is wrapped in double quotes so PostgreSQL matches its
                        // case exactly.
                        connection.Execute("\"" + storedProcedureName + "\"",
                            dynamicParameters,
                            commandType: CommandType.StoredProcedure);

                        // After Execute, the output parameters hold the cursor names the procedure
                        // assigned, and FetchQuery turns them into FETCH statements.
                        var cursor1 = dynamicParameters.Get<string>("ref1");
                        var cursor2 = dynamicParameters.Get<string>("ref2");

                        List<I> result = connection.Query<I>(FetchQuery(cursor1)).ToList();

                        // No count row gives default(T); more than one row throws.
                        T count = connection.Query<T>(FetchQuery(cursor2)).SingleOrDefault();

                        return (result, count);
                    }
                }
            }, ExecuteLogInfo(storedProcedureName));
        }

        /// <summary>
        /// For cursor name c1 this returns FETCH ALL IN "c1"; which reads every remaining row of
        /// that cursor. The quotes keep the name's case.
        /// </summary>
        protected static string FetchQuery(string cursorName)
        {
            return "FETCH ALL IN \"" + cursorName + "\";";
        }

        protected static string QueryToExecuteFunctionWithReturnedValue(string function, object parameters)
        {
            var parametersForQuery = ParametersForQuery(parameters);
            string query = $"SELECT * FROM \"{function}\"({parametersForQuery})";

            _logger.Trace("Query to execute: {Query}", query);

            return query;
        }

        /// <summary>
        /// Selects the function call itself as one column instead of expanding its result set;
        /// ExecuteFunction and Execute use this form and discard the result.
        /// </summary>
        protected static string QueryToExecuteFunction(string function, object parameters)
        {
            var parametersForQuery = ParametersForQuery(parameters);
            string query = $"SELECT \"{function}\"({parametersForQuery})";

            _logger.Trace("Query to execute: {Query}", query);

            return query;
        }

        protected static string ParametersForQuery(object parameters)
        {
            string AddParameter(PropertyInfo property)
            {
                return "@" + property.Name;
            }

            string parametersForQuery = string.Empty;

            if (parameters != null)
            {
                if (parameters is ExpandoObject)
                {
                    ICollection<string> keys = ((IDictionary<string, object>)(parameters as ExpandoObject)).Keys;

                    return string.Join(",", keys.Select(key => "@" + key));
                }

                var propertyInfos = parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList();
                return string.Join(",", propertyInfos.Select(AddParameter));
            }

            return parametersForQuery;
        }

        /// <summary>
        /// Null, empty or whitespace-only names are returned unchanged. A whitespace-only name is
        /// not empty, so callers send it down the named-database path. Other names are lowercased
        /// with current-culture rules, so "Tenant_A" becomes "tenant_a".
        /// </summary>
        protected static string NormalizeDatabaseName(string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                return databaseName;
            }

            return databaseName.ToLower();
        }

        /// <summary>
        /// Type handler for LinkParserStatistics to handle JSON string from PostgreSQL
        /// </summary>
        private sealed class LinkParserStatisticsTypeHandler : SqlMapper.TypeHandler<LinkParserStatistics>
        {
            /// <summary>
            /// Null, DBNull or an empty string give a new empty LinkParserStatistics rather than
            /// null, and so does the JSON text null, which Json.NET deserializes to null.
            /// Non-string values go through ToString before parsing, and malformed JSON lets
            /// Json.NET's exception propagate.
            /// </summary>
            public override LinkParserStatistics Parse(object value)
            {
                if (value == null || value is DBNull)
                {
                    return new LinkParserStatistics();
                }

                string json = value as string ?? value.ToString();
                if (string.IsNullOrEmpty(json))
                {
                    return new LinkParserStatistics();
                }

                return JsonConvert.DeserializeObject<LinkParserStatistics>(json) ?? new LinkParserStatistics();
            }

            /// <summary>
            /// A null value is written as the JSON of a new empty instance, so this handler never
            /// sends SQL NULL.
            /// </summary>
            public override void SetValue(IDbDataParameter parameter, LinkParserStatistics value)
            {
                // Set as JSON string for PostgreSQL
                parameter.Value = JsonConvert.SerializeObject(value ?? new LinkParserStatistics());

                // Set NpgsqlDbType to jsonb if it's an Npgsql parameter
                if (parameter is NpgsqlParameter npgsqlParameter)
                {
                    // Only Npgsql parameters get the jsonb type; any other parameter receives just
                    // the serialized string.
                    npgsqlParameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Jsonb;
                }
            }
        }
    }
}
