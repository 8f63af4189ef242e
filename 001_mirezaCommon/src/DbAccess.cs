/*
 * Maps objects of one configured type to one table in SQLite or SQL Server and builds every SQL
 * statement at run time. Column and table names are placed into the SQL text, while values go in
 * as numbered parameters. Read paths return either bare key lists (TableEntry) or whole objects
 * filled by SetRowValues. Write paths choose a statement shape per _dbType: INSERT OR REPLACE on
 * SQLite, and UPDATE followed by a conditional INSERT inside a transaction on SQL Server. Most
 * calls run inside RetryExecuter.Execute; on SQLite error code 1 they call EnsureTable before
 * rethrowing. Static members create and remove the database itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using mireza.Common.Database;
using NLog;
using Pri.LongPath;
using File = Pri.LongPath.File;

namespace mireza.Common
{
    /// <summary>
    /// Table access for one mapped type. _tableName, _normalizedPrimaryKeyName, _primaryKeyName,
    /// _propertyInfoMap, _typeHelper and _dbType are inherited from DbBase, and every query in this
    /// class is built from them.
    /// </summary>
    public class DbAccess : DbBase, IDbAccess
    {
        /// <summary>
        /// All arguments go straight to DbBase; this class adds no state of its own.
        /// </summary>
        public DbAccess(CmtDbType dbType, string connectionString, string databaseName, System.Type type, bool inheritedMembers) :
            base(dbType, connectionString, databaseName, type, inheritedMembers)
        {
        }

        public TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct)
        {
            var cmd = new StringBuilder();
            cmd.AppendFormat("SELECT {0} {1} FROM {2} WHERE ", distinct ? "DISTINCT" : string.Empty, _normalizedPrimaryKeyName, _tableName);
            // Parameter numbering starts at 1 and rises with each constraint, so every name in the
            // WHERE clause matches exactly one entry in parameters.
            var cnt = 1;
            var first = string.Empty;
            var parameters = new List<IDbDataParameter>();
            foreach (var key in constraints.Keys)
            {
                cmd.Append(first);
                cmd.AppendFormat("{0}=@v{1}", key, cnt);
                // The separator starts empty, so the first condition gets no leading AND.
                first = " AND ";
                parameters.Add(_typeHelper.GetParameter("@v" + cnt, constraints[key]));
                cnt += 1;
            }

            // The connection stays open only for this one read; ExecuteReader materializes the
            // rows before the using block disposes it.
            using (var connection = GetConnection())
            {
                return ExecuteReader(cmd.ToString(), parameters, connection).ToArray();
            }
        }

        /// <summary>
        /// Same key-only query as GetEntries, with orderBy appended verbatim after ORDER BY. It may
        /// therefore name one column, several columns or a direction, e.g. "Date DESC".
        /// </summary>
        public TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy)
        {
            var cmd = new StringBuilder();
            cmd.AppendFormat("SELECT {0} FROM {1} WHERE ", _normalizedPrimaryKeyName, _tableName);
            var cnt = 1;
            var first = string.Empty;
            var parameters = new List<IDbDataParameter>();
            foreach (var key in constraints.Keys)
            {
                cmd.Append(first);
                cmd.AppendFormat("{0}=@v{1}", key, cnt);
                first = " AND ";
                parameters.Add(_typeHelper.GetParameter("@v" + cnt, constraints[key]));
                cnt += 1;
            }

            cmd.AppendFormat(" ORDER BY {0}", orderBy);

            using (var connection = GetConnection())
            {
                return ExecuteReader(cmd.ToString(), parameters, connection).ToArray();
            }
        }

        /// <summary>
        /// Converts the key/value pairs into DbConstraint objects and delegates to the
        /// List&lt;DbConstraint&gt; overload. A null list becomes an empty one, and the SELECT then
        /// has no WHERE clause.
        /// </summary>
        public IEnumerable<TO> GetObjectsDeferred<TO>(List<KeyValuePair<string, object>> constraints,
            Paging paging = null, bool useOrOperator = false, int commandTimeout = -1)
            where TO : new()
        {
            if (constraints == null)
                return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            // Pair order is kept, so the @value numbering follows the order of the input list.
            var constraintsList = new List<DbConstraint>();
            foreach (var constraint in constraints)
                constraintsList.Add(new DbConstraint() { Name = constraint.Key, Value = constraint.Value });
            return GetObjectsDeferred<TO>(constraintsList, paging, useOrOperator,
                commandTimeout: -1);
        }

        /// <summary>
        /// Dictionary form of the same adapter. A null dictionary means no filter, so every row of
        /// the table is returned.
        /// </summary>
        public IEnumerable<TO> GetObjectsDeferred<TO>(Dictionary<string, object> constraints = null,
            Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            return GetObjectsDeferred<TO>(constraints.Keys.Select(c =>
                    new DbConstraint() { Name = c, Value = constraints[c] }).ToList(), paging, useOrOperator,
                commandTimeout: -1);
        }

        /// <summary>
        /// An iterator method: no SQL is built or run until the caller starts enumerating. Any
        /// exception, including the paging NotImplementedException, surfaces at the first MoveNext
        /// and not at the call. The connection and reader stay open while the caller iterates and
        /// close when enumeration ends or the enumerator is disposed. No retry wraps this method;
        /// GetObjects adds one by materializing the results.
        /// </summary>
        public IEnumerable<TO> GetObjectsDeferred<TO>(List<DbConstraint> constraints, Paging paging = null,
            bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            var cmd = new StringBuilder();
            var parameters = new List<IDbDataParameter>();
            // SELECT * lets SetRowValues see every column and match it against the properties of
            // TO.
            cmd.Append(string.Format("SELECT * FROM {0}", _tableName));
            if (constraints.Count > 0)
            {
                cmd.Append(" WHERE ");
                var first = string.Empty;
                var collate = string.Empty;
                var cnt = 1;
                // Each constraint contributes "Name Operator @valueN". With two constraints (Size,
                // ">", 10) and (Folder, "=", "a"), the result is "Size>@value1 AND
                // Folder=@value2". With useOrOperator the same conditions are joined by OR
                // instead.
                foreach (var constraint in constraints)
                {
                    cmd.Append(first);
                    // COLLATE is added only for SQLite and only when the constraint names a
                    // collating sequence. On SQL Server, collate keeps its empty value.
                    if (_dbType == CmtDbType.Sqlite)
                        collate = !string.IsNullOrEmpty(constraint.CollatingSequence) ?

                            $" COLLATE {constraint.CollatingSequence}" : "";
                    cmd.Append(string.Format("{0}{1}@value{2}{3}", constraint.Name, constraint.Operator, cnt, collate));
                    first = useOrOperator ? " OR " : " AND ";
                    parameters.Add(_typeHelper.GetParameter(string.Format("@value{0}", cnt), constraint.Value));
                    cnt += 1;
                }
            }

            // The sort column names come from the caller but are never placed in the SQL. Each one
            // becomes a parameter and is compared against every property name of TO.
            if (paging != null && paging.SortColumns.CheckAndAny())
            {
                cmd.Append(" ORDER BY ");
                for (var index = 0; index < paging.SortColumns.Count; index++)
                {
                    parameters.Add(_typeHelper.GetParameter($"@sortedColumn{index}",
                        paging.SortColumns[index].ColumnName.ToLower()));

                    // Property names of TO are used as both the comparison literal and the column
                    // reference, so only columns that share a name with a property of TO can be
                    // sorted on.
                    var properties = typeof(TO).GetProperties(); //this is the T passed (and not the column)

                    for (var i = 0; i < properties.Length; i++)
                    {
                        // For properties Id and Name and sort column "Name" DESC, this emits "CASE
                        // WHEN @sortedColumn0 = 'id' THEN id END DESC, CASE WHEN @sortedColumn0 =
                        // 'name' THEN name END DESC". Only the matching CASE is non-null per row,
                        // so it alone decides the order. Both sides are lower-cased so the match
                        // ignores case.
                        cmd.AppendFormat("CASE WHEN @sortedColumn" + index + " = '{0}' THEN {0} END {1}",
                            properties[i].Name.ToLower(), paging.SortColumns[index].SortDirection);
                        if (i + 1 < properties.Length) cmd.Append(", ");
                    }
                    // Several sort columns are separated by commas, so earlier entries in
                    // SortColumns take precedence.
                    if (index + 1 < paging.SortColumns.Count) cmd.Append(", ");
                }
            }

            //Add the SQLite paging statement
            if (paging?.PageSize != null && paging.PageNumber != null)
            {
                if (_dbType != CmtDbType.Sqlite)
                    throw new NotImplementedException("Paging only works for SQLITE DB.");

                // OFFSET is PageSize * PageNumber, so PageNumber counts from zero: PageSize 20
                // with PageNumber 3 skips 60 rows and returns rows 61 to 80. LIMIT/OFFSET is
                // SQLite syntax, hence the exception for other database types above.
                cmd.Append(" LIMIT @pageSize OFFSET @skip");
                parameters.Add(_typeHelper.GetParameter("@pageSize", paging.PageSize));
                parameters.Add(_typeHelper.GetParameter("@skip", paging.PageSize * paging.PageNumber));
            }


            using (var connection = GetConnection())
            {
                using (var command = _typeHelper.GetCommand())
                {
                    command.Connection = connection;
                    command.CommandText = cmd.ToString();

                    if (commandTimeout != -1)
                    {
                        command.CommandTimeout = 1200;
                    }
                    
                    // Parameters are attached only now because the paging and sorting branches may
                    // have appended to the list after the WHERE clause was built.
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The new() constraint on TO exists for this line: each row gets a
                            // fresh instance that SetRowValues fills from the current reader row.
                            var obj = new TO();

                            SetRowValues(obj, reader);
                            // Yielding inside the using blocks keeps the command, reader and
                            // connection alive between items.
                            yield return obj;
                        }
                        reader.Close();
                    }
                    // Clearing detaches the parameter objects from this command. SqlClient refuses
                    // to add a parameter that still belongs to another command's collection.
                    command.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// List form with eager results; it converts the pairs and delegates to the DbConstraint
        /// overload, passing commandTimeout on.
        /// </summary>
        public List<TO> GetObjects<TO>(List<KeyValuePair<string, object>> constraints,
            Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            var constraintsList = new List<DbConstraint>();
            foreach (var constraint in constraints)
                constraintsList.Add(new DbConstraint() { Name = constraint.Key, Value = constraint.Value });
            return GetObjects<TO>(constraintsList, paging, useOrOperator, commandTimeout);
        }

        /// <summary>
        /// Dictionary form with eager results; null means no filter.
        /// </summary>
        public List<TO> GetObjects<TO>(Dictionary<string, object> constraints = null,
            Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            if (constraints == null)
                return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

            return GetObjects<TO>(constraints.Keys.Select(c =>
                    new DbConstraint() { Name = c, Value = constraints[c] }).ToList(), paging, useOrOperator,
                commandTimeout);
        }

        /// <summary>
        /// Calls ToList inside the retried delegate, so a failure part-way through reading restarts
        /// the whole query instead of returning a partial list. Error code 1 from SQLite triggers
        /// EnsureTable before the exception goes back to RetryExecuter.Execute.
        /// </summary>
        public List<TO> GetObjects<TO>(List<DbConstraint> constraints, Paging paging = null,
            bool useOrOperator = false, int commandTimeout = -1) where TO : new()
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    return GetObjectsDeferred<TO>(constraints, paging, useOrOperator, commandTimeout).ToList();
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1)
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database get objects");
        }

        /// <summary>
        /// Returns every primary key in the table, in whatever order the database yields them.
        /// </summary>
        public TableEntry[] GetAllEntries()
        {
            List<TableEntry> entries;
            using (var connection = GetConnection())
            {
                var query = string.Format("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName);
                entries = ExecuteReader(query, new List<IDbDataParameter>(), connection);
            }

            return entries.ToArray();
        }

        /// <summary>
        /// Key-only lookup on one column, ordered by that same column. The value is always bound as
        /// a string parameter.
        /// </summary>
        public TableEntry[] GetEntries(string name, string value)
        {
            List<TableEntry> entries;
            var query = string.Format("SELECT {0} FROM {1} WHERE {2}=@value1 ORDER BY {2}", _normalizedPrimaryKeyName,
                _tableName, name);
            var parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value1", value)
            };
            using (var connection = GetConnection())
            {
                entries = ExecuteReader(query, parameters, connection);
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Two equality conditions joined by AND; results are ordered by the first column only.
        /// </summary>
        public TableEntry[] GetEntries(string name, string value, string name2, string value2)
        {
            List<TableEntry> entries;
            var query = string.Format("SELECT {0} FROM {1} WHERE {2}=@value1 AND {3}=@value2 ORDER BY {2}",
                _normalizedPrimaryKeyName, _tableName, name, name2);
            var parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value1", value),
                _typeHelper.GetParameter("@value2", value2)
            };
            using (var connection = GetConnection())
            {
                entries = ExecuteReader(query, parameters, connection);
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Produces "(name=v1) AND (name2=v2 OR name3=v3)": the first condition must hold, and
        /// either of the other two may.
        /// </summary>
        public TableEntry[] GetEntriesOr(string name, string value, string name2, string value2, string name3, string value3)
        {
            List<TableEntry> entries;
            using (var connection = GetConnection())
            {
                var query = string.Format("SELECT {0} FROM {1}  WHERE ({2}=@value1) AND ({3}=@value2 OR {4}=@value3) ORDER BY {2}",
                    _normalizedPrimaryKeyName, _tableName, name, name2, name3);
                var parameters = new List<IDbDataParameter>
                {
                    _typeHelper.GetParameter("@value1", value),
                    _typeHelper.GetParameter("@value2", value2),
                    _typeHelper.GetParameter("@value3", value3)
                };
                entries = ExecuteReader(query, parameters, connection);
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Produces "(name=v1) AND (name2&lt;&gt;v2 AND name3&lt;&gt;v3)". In SQL, rows where name2
        /// or name3 is NULL fail &lt;&gt; and are therefore excluded too.
        /// </summary>
        public TableEntry[] GetEntriesNot(string name, string value, string name2, string value2, string name3, string value3)
        {
            List<TableEntry> entries;
            var query =
                string.Format("SELECT {0} FROM {1} WHERE ({2}=@value1) AND ({3}<>@value2 AND {4}<>@value3) ORDER BY {2}",
                    _normalizedPrimaryKeyName, _tableName, name, name2, name3);
            var parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value1", value),
                _typeHelper.GetParameter("@value2", value2),
                _typeHelper.GetParameter("@value3", value3)
            };
            using (var connection = GetConnection())
            {
                entries = ExecuteReader(query, parameters, connection);
            }
            return entries.ToArray();
        }

        /// <summary>
        /// A variable-length version of GetEntriesNot: the first column must equal value, and every
        /// pair in values must differ.
        /// </summary>
        public TableEntry[] GetEntriesNot(string name, string value, List<NameValueStringPair> values)
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName));
            var parameters = new List<IDbDataParameter> { _typeHelper.GetParameter("@value1", value) };
            sb.Append(string.Format(" WHERE ({0}=@value1) AND (", name));
            // Numbering starts at 2 because @value1 is already taken by the equality condition
            // above.
            var cnt = 2;
            var first = string.Empty;

            foreach (var s in values)
            {
                sb.Append(first);
                sb.Append(string.Format("{0}<>@value{1}", s.Name, cnt));
                parameters.Add(_typeHelper.GetParameter(string.Format("@value{0}", cnt), s.Value));
                first = " AND ";
                cnt += 1;
            }

            // The closing parenthesis ends the group opened in the WHERE clause above.
            sb.Append(string.Format(") ORDER BY {0}", name));

            using (var connection = GetConnection())
            {
                return ExecuteReader(sb.ToString(), parameters, connection).ToArray();
            }
        }

        /// <summary>
        /// Shared runner for the key-only queries. It uses the caller's open connection and reads
        /// column 0 of each row as a string into TableEntry.Id. GetString requires the key column
        /// to hold text. The retry re-runs the command on that same connection.
        /// </summary>
        private List<TableEntry> ExecuteReader(string query, IEnumerable<IDbDataParameter> parameters,
            IDbConnection connection)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    var list = new List<TableEntry>();
                    using (var command = _typeHelper.GetCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = query;
                        // Each attempt is capped at 120 seconds.
                        command.CommandTimeout = 120;
                        foreach (var parameter in parameters)
                        {
                            command.Parameters.Add(parameter);
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var te = new TableEntry();
                                te.Id = reader.GetString(0);
                                list.Add(te);
                            }
                            reader.Close();
                        }
                        // Detaching the parameters lets a retry attach the same parameter objects
                        // to a fresh command.
                        command.Parameters.Clear();
                    }

                    return list;
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1)
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database read IDs");
        }

        /// <summary>
        /// Despite its name, messageSize is a column name: the query selects the key and that
        /// column, and the second column is read as Int32 into Size. Unlike the other key readers,
        /// it opens its own connection through GetConnectionInternal inside the retried delegate,
        /// so each attempt gets a new connection.
        /// </summary>
        public TableEntry[] GetEntries(string name, string messageSize, string value)
        {
            return RetryExecuter.Execute<TableEntry[]>(() =>
            {
                try
                {
                    using (var connection = GetConnectionInternal())
                    {
                        var query = string.Format("SELECT {0},{1} FROM {2} WHERE {3}=@value",
                            _normalizedPrimaryKeyName, messageSize, _tableName, name);
                        var list = new List<TableEntry>();
                        using (var command = _typeHelper.GetCommand())
                        {
                            command.CommandText = query;
                            command.Connection = connection;
                            command.CommandTimeout = 120; //Means the command attempt will terminate after 2minutes
                            command.Parameters.Add(_typeHelper.GetParameter("@value", value));
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var te = new TableEntry();
                                    te.Id = reader.GetString(0);
                                    te.Size = reader.GetInt32(1);
                                    list.Add(te);
                                }
                                reader.Close();
                            }
                            command.Parameters.Clear();
                        }
                        return list.ToArray();
                    }
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1)
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database get enties");
        }

        /// <summary>
        /// Reads a fixed table and columns (InternalMailMessage) regardless of _tableName. It
        /// returns null when no row matches the id, and reads the subject as a string and the date
        /// as a DateTime from columns 1 and 2.
        /// </summary>
        public PartialMailEntry GetPartialMailEntry(string id)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using (var connection = GetConnectionInternal())
                    {
                        using (var command = _typeHelper.GetCommand())
                        {
                            command.Connection = connection;
                            command.CommandText =
                                "SELECT Id, InternalSubject, InternalDate FROM InternalMailMessage WHERE Id=@value";
                            command.Parameters.Add(_typeHelper.GetParameter("@value", id));
                            using (var reader = command.ExecuteReader())
                            {
                                PartialMailEntry entry = null;
                                if (reader.Read())
                                {
                                    entry = new PartialMailEntry();
                                    entry.Id = reader.GetString(0);
                                    entry.Subject = reader.GetString(1);
                                    entry.Date = reader.GetDateTime(2);
                                }
                                reader.Close();
                                return entry;
                            }
                        }
                    }
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1) //table not found
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database get partial mail entry");
        }

        /// <summary>
        /// Deletes by primary key. The result is true when ExecuteCommand returns nonzero, which
        /// for one key normally means the row existed.
        /// </summary>
        public bool Delete(string value)
        {
            var cmd =
                string.Format("DELETE FROM {0} WHERE {1}=@value", _tableName, _normalizedPrimaryKeyName);
            var parameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value", value)
            };
            return ExecuteCommand(cmd, parameters) != 0;
        }

        /// <summary>
        /// Refusing a null or empty constraint list means this overload never issues an unfiltered
        /// DELETE.
        /// </summary>
        public bool Delete(List<DbConstraint> constraints)
        {
            if(constraints == null || constraints.Count == 0)
                throw new ArgumentException("constraints");

            var cmd = new StringBuilder();
            var parameters = new List<IDbDataParameter>();
            cmd.Append(string.Format("DELETE FROM {0}", _tableName));
            if (constraints.Count > 0)
            {
                cmd.Append(" WHERE ");
                var first = string.Empty;
                var cnt = 1;
                foreach (var constraint in constraints)
                {
                    cmd.Append(first);
                    // Conditions are joined by AND only; there is no OR option here, unlike
                    // GetObjectsDeferred.
                    cmd.Append(string.Format("{0}{1}@value{2}", constraint.Name, constraint.Operator, cnt));
                    first = " AND ";
                    parameters.Add(_typeHelper.GetParameter(string.Format("@value{0}", cnt), constraint.Value));
                    cnt += 1;
                }
            }

            return ExecuteCommand(cmd.ToString(), parameters) != 0;
        }

        /// <summary>
        /// With null or empty constraints it counts the whole table. It returns 0 if the reader
        /// yields no row, and reads the count with GetInt32.
        /// </summary>
        public int Count(List<DbConstraint> constraints)
        {
            var cmd = new StringBuilder();
            var parameters = new List<IDbDataParameter>();
            cmd.Append(string.Format("SELECT COUNT(*) FROM {0}", _tableName));
            if (constraints != null && constraints.Count > 0)
            {
                cmd.Append(" WHERE ");
                var first = string.Empty;
                var cnt = 1;
                foreach (var constraint in constraints)
                {
                    cmd.Append(first);
                    cmd.Append(string.Format("{0}{1}@value{2}", constraint.Name, constraint.Operator, cnt));
                    first = " AND ";
                    parameters.Add(_typeHelper.GetParameter(string.Format("@value{0}", cnt), constraint.Value));
                    cnt += 1;
                }
            }

            using (var connection = GetConnection())
            {
                using (var command = _typeHelper.GetCommand())
                {
                    command.Connection = connection;
                    command.CommandText = cmd.ToString();
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        var retVal = 0;
                        if (reader.Read())
                        {
                            retVal = reader.GetInt32(0);
                        }
                        reader.Close();
                        return retVal;
                    }
                }
            }
        }

        /// <summary>
        /// Fills an existing object from the row whose primary key equals value. It returns false
        /// and leaves obj untouched when no row matches. The type name of obj appears in the retry
        /// label.
        /// </summary>
        public bool Load(object obj, string value)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using (var connection = GetConnectionInternal())
                    {
                        return Load(_normalizedPrimaryKeyName, value, obj, connection);
                    }
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1)
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database load [" + obj.GetType().FullName + "]");
        }

        /// <summary>
        /// Only the first matching row is applied to obj; any further matches are ignored.
        /// </summary>
        private bool Load(string column, string value, object obj, IDbConnection connection)
        {
            var success = false;
            var cmd = string.Format("SELECT * FROM {0} WHERE {1}=@value", _tableName, column);
            using (var command = _typeHelper.GetCommand())
            {
                command.Connection = connection;
                command.CommandText = cmd;
                command.Parameters.Add(_typeHelper.GetParameter("@value", value));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        success = true;
                        SetRowValues(obj, reader);
                    }
                    reader.Close();
                }
                command.Parameters.Clear();
            }
            return success;
        }

        /// <summary>
        /// Reads one column, named by name, of the row whose primary key equals the key held in
        /// obj. GetParameter takes the key value from obj. It returns null when no row matches,
        /// otherwise the raw reader value, which may be DBNull.
        /// </summary>
        public object LoadSingleValue(string name, object obj)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using (var connection = GetConnectionInternal())
                    {
                        var cmd = string.Format("SELECT {0} FROM {1} WHERE {2}=@constraint", name, _tableName,
                            _normalizedPrimaryKeyName);
                        using (var command = _typeHelper.GetCommand())
                        {
                            command.Connection = connection;
                            command.CommandText = cmd;
                            command.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                            using (var reader = command.ExecuteReader())
                            {
                                object retVal = null;
                                if (reader.Read())
                                {
                                    retVal = reader[0];
                                }
                                reader.Close();
                                return retVal;
                            }
                        }
                    }
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1)
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database load single value");
        }

        /// <summary>
        /// Brings an existing table up to date with the mapped properties. Columns that are missing
        /// are added, along with their single and multi-column indexes, and multi-column indexes
        /// that involve existing columns are rebuilt. If no columns come back the table does not
        /// exist yet and nothing is done here. Every statement runs in one transaction, so either
        /// all changes apply or none do.
        /// </summary>
        public void CheckSchema()
        {
            var columnNames = GetColumnNames(_tableName);
            if (columnNames.Count == 0)
            {
                return;
            }

            IDbTransaction transaction = null;
            try
            {
                var commands = new List<string>();
                var indexMap = new Dictionary<string, SortedList<int, string>>();
                // Both sets ignore case because index names are built from property names. What
                // goes into each set is decided by CheckPropertyForMultiColumnIndex.
                var existingIndexes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var existingMultiColumnIndexes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var columnInfo in _propertyInfoMap.Values)
                {
                    // GetColumnNames lower-cases its results, so the property name is lower-cased
                    // too before the comparison.
                    if (!(columnNames.Contains(columnInfo.PropertyInfo.Name.ToLowerInvariant())))
                    {
                        commands.Add(string.Format("ALTER TABLE {0} ADD {1}", _tableName,
                            DbTypeHelperFactory.GetCreateTableColumnExpression(columnInfo, _dbType, _tableName)));
                        if (columnInfo.HasIndex)
                        {
                            // Single-column index names follow the pattern Property_Table_Index,
                            // e.g. Size_Mail_Index for property Size on table Mail.
                            commands.Add(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({0});",
                                columnInfo.PropertyInfo.Name, _tableName));
                        }

                        if (columnInfo.HasMultiColumnIndex)
                        {
                            CheckPropertyForMultiColumnIndex(columnInfo, indexMap, existingIndexes);
                        }
                    }
                    else if (columnInfo.HasMultiColumnIndex)
                    {
                        CheckPropertyForMultiColumnIndex(columnInfo, indexMap, existingMultiColumnIndexes);
                    }
                }

                // Each entry maps an index name to its columns. SortedList orders the columns by
                // their integer key, so that key sets their position in the CREATE INDEX column
                // list.
                foreach (var index in indexMap)
                {
                    if (index.Value != null && index.Value.Values.Count > 0)
                    {
                        // When the index name is in both sets, an index of that name is dropped
                        // before it is recreated with the new column list. SQLite's DROP INDEX
                        // takes only the name, while SQL Server's also needs ON table.
                        if (existingMultiColumnIndexes.Contains(index.Key) && existingIndexes.Contains(index.Key))
                        {
                            commands.Add(string.Format((_dbType == CmtDbType.Sqlite ?
                                    "DROP INDEX {0}_{1}_Index;" :
                                    "DROP INDEX {0}_{1}_Index ON {1};"),
                                index.Key, _tableName));
                            commands.Add(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({2});", index.Key, _tableName,
                                string.Join(",", index.Value.Values)));
                        }
                        else
                        {
                            commands.Add(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({2});", index.Key, _tableName,
                                string.Join(",", index.Value.Values)));
                        }
                    }
                }

                // Nothing is opened when the schema already matches.
                if (commands.Count > 0)
                {
                    using (var connection = GetConnection())
                    {
                        transaction = connection.BeginTransaction();
                        foreach (var command in commands)
                        {
                            ExecuteCommand(connection, transaction, command, null);
                        }

                        transaction.Commit();
                        transaction.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed rollback is ignored so that the schema error, not the rollback error,
                // is reported. Only the message text of the original exception is carried into the
                // new one.
                if (transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception)
                    {
                    }
                }

                throw new Exception(string.Format("Unable to update schema. {0}", ex.Message));
            }
        }

        private List<string> GetColumnNames(string tableName)
        {
            try
            {
                var cmd = _dbType == CmtDbType.Sqlite ? string.Format("PRAGMA table_info('{0}')", tableName) :
                    string.Format("SELECT column_name,* FROM INFORMATION_SCHEMA.COLUMNS where table_name = '{0}'", tableName);
                var columnName = _dbType == CmtDbType.Sqlite ? "name" : "column_name";
                using (var connection = GetConnection())
                {
                    var retVal = new List<string>();
                    using (var command = _typeHelper.GetCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = cmd;
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                retVal.Add(reader[columnName].ToString().ToLowerInvariant());
                            }
                            reader.Close();
                        }
                    }
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Unable to get column names. {0}", ex.Message));
            }
        }

        private List<string> GetValues(IDbConnection connection, string cmd, string columnName)
        {
            var retVal = new List<string>();
            using (var command = _typeHelper.GetCommand())
            {
                command.Connection = connection;
                command.CommandText = cmd;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        retVal.Add(reader[columnName].ToString().ToLowerInvariant());
                    }

                    reader.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Static, so no instance or table is needed. SQLite deletes the data file; SQL Server
        /// drops the database named by appName. It returns true whenever no exception is thrown,
        /// including when there was nothing to remove.
        /// </summary>
        public static bool RemoveDatabase(CmtDbType dbType, string connectionString, string appName)
        {
            var connection = DbTypeHelperFactory.Get(dbType).GetConnection();
            try
            {
                string cmd = null;
                if (dbType == CmtDbType.Sqlite)
                {
                    // Clearing every pooled SQLite connection releases open file handles so the
                    // delete can succeed.
                    SQLiteConnection.ClearAllPools();
                    var fileName = StringUtil.GetDataLocation(connectionString);
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                else
                {
                    // Doubling each ] keeps appName inside the bracket-quoted identifier, e.g.
                    // "a]b" becomes [a]]b]. The existence check uses the @name parameter instead.
                    cmd = string.Format("if exists(select * from sys.databases where name = @name) drop database [{0}]",
                        (appName ?? string.Empty).Replace("]", "]]"));
                    SqlConnection.ClearAllPools();
                    // The statement runs from master with pooling off, because a database cannot
                    // be dropped from a connection that is using it, and a pooled connection could
                    // keep it in use.
                    connection.ConnectionString = connectionString + ";Initial Catalog=master;Pooling=false";
                    connection.Open();
                    using (var command = DbTypeHelperFactory.Get(dbType).GetCommand(connection, cmd, null))
                    {
                        command.Parameters.Add(DbTypeHelperFactory.Get(dbType).GetParameter("@name", appName));
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            finally
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Static counterpart of RemoveDatabase. SQLite creates an empty file when none exists yet;
        /// SQL Server creates the database only if it is absent. Both branches leave an existing
        /// database untouched and return true.
        /// </summary>
        public static bool CreateDatabase(CmtDbType dbType, string connectionString, string appName)
        {
            var connection = DbTypeHelperFactory.Get(dbType).GetConnection(connectionString);
            try
            {
                if (connection is SQLiteConnection)
                {
                    var fileName = StringUtil.GetDataLocation(connectionString);
                    if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName))
                    {
                        SQLiteConnection.CreateFile(fileName);
                    }
                }
                else
                {
                    // AUTO_CLOSE OFF is applied only when the database is newly created, inside
                    // the same IF block.
                    var cmd = string.Format(
                        "IF NOT EXISTS(SELECT * FROM sys.databases WHERE NAME = @name) " +
                            "BEGIN CREATE DATABASE [{0}]; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF; END",
                        (appName ?? string.Empty).Replace("]", "]]"));
                    connection.Open();

                    using (var command = DbTypeHelperFactory.Get(dbType).GetCommand(connection, cmd, null))
                    {
                        command.Parameters.Add(DbTypeHelperFactory.Get(dbType).GetParameter("@name", appName));
                        command.ExecuteNonQuery();
                    }
                }

                return true;
            }
            finally
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Checks for a row whose primary key equals the key held in obj.
        /// </summary>
        public bool Exists(object obj)
        {
            return Exists(_normalizedPrimaryKeyName, obj);
        }

        /// <summary>
        /// Insert-only save: with allowUpdate false, an existing row is left unchanged.
        /// </summary>
        public bool Save(object obj, IDbConnection connection = null)
        {
            return Save(obj, false, connection);
        }

        /// <summary>
        /// Bulk update the specified objects. This is a mass single value update, *ie.
        /// <para/>SQL: UPDATE Table SET value = 1 WHERE guid = "value"
        /// </summary>
        /// <param name="objects">A dictionary of dictionarys, with the outer key as the objects to update and the inner dictionary mapping column names to values</param>
        /// <param name="field">The WHERE field</param>
        public void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field)
        {
            // A null or empty map produces no statement at all.
            if (objects == null || objects.Count == 0)
                return;

            var cmd = new StringBuilder();
            var parameters = new List<IDbDataParameter>();
            object obj;
            string type;
            // The count runs across every statement in the batch, so the SET parameters stay
            // unique: two rows each setting Status produce @p0 and @p1.
            var totalParams = 0;

            // One UPDATE statement per outer key, all sent as a single batch. Each statement's
            // WHERE parameter is named after the key's position, e.g. @f0 and @f1.
            foreach (var value in objects.Keys.Select((key, index) => new {key, index}))
            {
                cmd.Append(String.Format("UPDATE {0} SET ", _tableName));
                var first = "";

                foreach (var key in objects[value.key].Keys)
                {
                    obj = objects[value.key][key];
                    cmd.Append(first);
                    // A null value is written as a SQL NULL literal and takes no parameter, so
                    // totalParams does not advance.
                    if (obj == null)
                    {
                        cmd.Append(String.Format("{0} = NULL", key));
                        first = ",";
                        continue;
                    }
                    type = obj.GetType().Name;
                    if (type == "String" || type == "Exception" || type == "List`1")
                    {
                        // Sometimes strings can actually be empty, and that embedded into a blank parameter out of the query..
                        // however, the command itself does not like blank/empty parameters
                        if (string.IsNullOrWhiteSpace(obj.ToString()))
                        {
                            cmd.Append(String.Format("{0} = '{1}'", key, obj));
                        }
                        else
                        {
                            cmd.Append(String.Format("{0} = @p{1}", key, totalParams));
                            parameters.Add(GetParameterWithValue(key, String.Format("p{0}", totalParams), obj));
                            totalParams += 1;
                        }
                    }
                    else
                    {
                        cmd.Append(String.Format("{0} = @p{1}", key, totalParams));
                        parameters.Add(GetParameterWithValue(key, String.Format("p{0}", totalParams), obj));
                        totalParams += 1;
                    }
                    first = ",";
                }

                cmd.Append(string.Format(" WHERE {0} = @f{1};", field, value.index));
                parameters.Add(GetParameterWithValue(field, String.Format("f{0}", value.index), value.key));
            }

            var sql = cmd.ToString();
            ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// Bulk update the specified objects. This is a mass single value update, *ie.
        /// <para/>SQL: UPDATE Table SET value = 1 WHERE guid = "value"
        /// </summary>
        /// <param name="valuesToSet">The values that must be replaced</param>
        /// <param name="field">The WHERE field</param>
        /// <param name="value">Value compared against in the where statement</param>
        public void BulkUpdate(Dictionary<string, object> valuesToSet, string field = null, string value = null)
        {
            if (valuesToSet == null || valuesToSet.Count == 0)
            {
                return;
            }

            var cmd = new StringBuilder();
            cmd.Append(string.Format("UPDATE {0} SET ", _tableName));
            var parameters = new List<IDbDataParameter>();
            var first = "";    // used to prevent trailing ',' in cmd

            IDbDataParameter param;

            foreach (var column in valuesToSet.Keys)
            {
                cmd.Append(first);
                // Each column is bound to a parameter of the same name, so a column may appear
                // only once.
                cmd.Append(string.Format("{0}=@{0}", column))    ;
                first = ",";

                param = GetParameterWithValue(column, column, valuesToSet[column]);
                if (param != null)
                    parameters.Add(param);
            }

            // Without field there is no WHERE clause, so every row in the table receives the
            // values.
            if (field != null)
            {
                // The WHERE parameter is "f" plus the column name, e.g. @fOwner. The prefix keeps
                // it distinct from a SET parameter for the same column.
                cmd.Append(String.Format(" WHERE {0} = @f{1}", field, field));
                parameters.Add(GetParameterWithValue(field, "f" + field, value));
            }

            ExecuteCommand(cmd.ToString(), parameters);
        }

        /// <summary>
        /// Inserts rows given as column-name-to-value maps. SQLite runs one INSERT OR REPLACE per
        /// row inside a single transaction. SQL Server loads a DataTable through SqlBulkCopy, so
        /// there rows with an existing key are not replaced.
        /// </summary>
        public void BulkInsert(List<Dictionary<string, object>> objects)
        {
            if (_dbType == CmtDbType.Sqlite)
            {
                // EnsureTable runs first so that the inserts inside the transaction have a table
                // to write to.
                EnsureTable();
                using (var connection = GetConnection())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var obj in objects)
                        {
                            var parameters = new List<IDbDataParameter>();
                            foreach (var key in obj)
                            {
                                parameters.Add(GetParameterWithValue(key.Key, key.Key, key.Value));
                            }
                            // The INSERT lists only the mapped columns whose keys are present in the
                            // row, and each of them gets a parameter.
                            var rowCols = obj.Keys.Where(_propertyInfoMap.ContainsKey).ToList();
                            var insert = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(rowCols, "")}) VALUES ({GetColumns(rowCols, "@")})";
                            ExecuteCommand(connection, transaction, insert, parameters);
                        }
                        transaction.Commit();
                    }
                }
            }
            else
            {
                // The DataTable carries one column per mapped property with its resolved type, and
                // its column names match the destination table so the mappings below are one to
                // one.
                var table = new DataTable(_tableName + "Temp");
                try
                {
                    foreach (var propertyInfo in _propertyInfoMap.Values)
                    {
                        table.Columns.Add(propertyInfo.PropertyInfo.Name, propertyInfo.ResolvedType);
                    }

                    foreach (var obj in objects)
                    {
                        var row = table.NewRow();
                        foreach (var key in obj.Keys)
                        {
                            // Only keys present in the map are set; all other columns stay DBNull.
                            // Assigning to a key that is not a DataTable column throws
                            // ArgumentException from the DataRow indexer.
                            row[key] = GetParameterWithValue(key, key, obj[key]).Value;
                        }

                        table.Rows.Add(row);
                    }

                    RetryExecuter.Execute(
                        () =>
                        {
                            // Each retry attempt opens its own connection and transaction, and
                            // commits only after WriteToServer has sent every batch.
                            using (var sqlConnection = new SqlConnection(_connectionString))
                            {
                            sqlConnection.Open();
                            using (var sqlTransaction = sqlConnection.BeginTransaction())
                            using (var bulkCopy = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.Default, sqlTransaction))
                            {
                                bulkCopy.BulkCopyTimeout = 60;
                                // Rows are sent in batches of 500, and each attempt is given a
                                // 60-second bulk-copy timeout.
                                bulkCopy.BatchSize = 500;

                                foreach (DataColumn column in table.Columns)
                                {
                                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                                }

                                bulkCopy.DestinationTableName = _tableName;
                                bulkCopy.WriteToServer(table);
                                sqlTransaction.Commit();
                            }
                            }
                        }, "Bulk SQL insert");
                }
                finally
                {
                    table.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes one row per id, and every row gets the same column values. Columns named in
        /// values use those values; every other non-key column takes its value from
        /// defaultValuesObject. For ids ["a","b"] this gives two rows that differ only in their
        /// primary key.
        /// </summary>
        public void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject)
        {
            if (_dbType == CmtDbType.Sqlite)
            {
                EnsureTable();
                var parameters = new List<IDbDataParameter>();
                // The key name is added to the set so it is never treated as a value column.
                var vals = new HashSet<string>(values.Keys) { _primaryKeyName };
                var columns = new List<string>();
                foreach (var info in _propertyInfoMap.Values)
                {
                    columns.Add(info.PropertyInfo.Name);
                    if (_primaryKeyName != info.PropertyInfo.Name)
                    {
                        parameters.Add(vals.Contains(info.PropertyInfo.Name) ? GetParameterWithValue(info.PropertyInfo.Name, info.PropertyInfo.Name, values[info.PropertyInfo.Name]) :
                        GetParameter(info.PropertyInfo.Name, info.PropertyInfo.Name, defaultValuesObject));
                    }
                }

                // Slot 0 is reserved for the primary key. The loop below replaces only this slot
                // for each id, and all other parameters are reused unchanged.
                parameters.Insert(0, GetParameterWithValue(_primaryKeyName, _primaryKeyName, string.Empty));

                using (var connection = GetConnection())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var id in ids)
                        {
                            parameters[0] = GetParameterWithValue(_primaryKeyName, _primaryKeyName, id);
                            // The column list includes every mapped property, the key among them,
                            // and each one has a parameter named after it in the list.
                            var insert = $"INSERT OR REPLACE INTO {_tableName} ({GetColumns(columns, "")}) VALUES ({GetColumns(columns, "@")})";
                            ExecuteCommand(connection, transaction, insert, parameters);
                        }
                        transaction.Commit();
                    }
                }
            }
            else
            {
                using (var table = new DataTable(_tableName + "Temp"))
                {
                    // Default values are computed once from defaultValuesObject and then copied
                    // into every row.
                    var defaultValues = new Dictionary<string, object>();
                    var addedColumns = new HashSet<string>(values.Keys) { _primaryKeyName };
                    foreach (var propertyInfo in _propertyInfoMap.Values)
                    {
                        table.Columns.Add(propertyInfo.PropertyInfo.Name, propertyInfo.ResolvedType);
                        if (!addedColumns.Contains(propertyInfo.PropertyInfo.Name))
                        {
                            defaultValues.Add(propertyInfo.PropertyInfo.Name, GetParameter(propertyInfo.PropertyInfo.Name, propertyInfo.PropertyInfo.Name, defaultValuesObject).Value);
                        }
                    }

                    foreach (var id in ids)
                    {
                        var row = table.NewRow();
                        // The key is set first, then the explicit values, then the defaults. The
                        // key name is in addedColumns, so defaults never overwrite it.
                        row[_primaryKeyName] = id;
                        foreach (var key in values.Keys)
                        {
                            row[key] = GetParameterWithValue(key, key, values[key]).Value;
                        }

                        foreach (var key in defaultValues.Keys)
                        {
                            row[key] = defaultValues[key];
                        }

                        table.Rows.Add(row);
                    }

                    // Unlike the other BulkInsert, this copy runs without RetryExecuter or an
                    // explicit transaction.
                    using (var bulkCopy = new SqlBulkCopy(_connectionString))
                    {
                        bulkCopy.BulkCopyTimeout = 60;
                        bulkCopy.BatchSize = 500;

                        foreach (DataColumn column in table.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        }

                        bulkCopy.DestinationTableName = _tableName;
                        bulkCopy.WriteToServer(table);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the table if it exists and creates it again through EnsureTable, so all rows are
        /// lost.
        /// </summary>
        public void Recreate()
        {
            if (Exists())
            {
                var cmd = string.Format(CultureInfo.InvariantCulture, "DROP TABLE {0}", _tableName);
                ExecuteCommand(cmd, new List<IDbDataParameter>(), null);
            }
            EnsureTable();
        }

        /// <summary>
        /// Single-column form of SaveSingleObject.
        /// </summary>
        public void SaveSingleObject(object obj, string name, object value)
        {
            SaveSingleObject(obj, new Dictionary<string, object>
            {
                {name, value}
            });
        }

        /// <summary>
        /// On SQLite, the row is written with INSERT OR REPLACE when allowUpdate is set or the key
        /// is absent. The method returns false only when the row exists and allowUpdate is false.
        /// On SQL Server, the result is whether ExecuteCommand returned a positive count. Any other
        /// database type throws.
        /// </summary>
        public bool Save(object obj, bool allowUpdate, IDbConnection connection = null)
        {
            var parameters = GetParameterCollection(obj, "");
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    if (allowUpdate || !Exists(obj))
                    {
                        var cmd = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})",
                            _tableName, GetColumns(""), GetColumns("@"));
                        ExecuteCommand(cmd, parameters, connection);
                        return true;
                    }
                    break;

                case CmtDbType.SqlServer:
                    var cmdSql = string.Empty;

                    // UPDATE first, and INSERT only if @@ROWCOUNT shows the UPDATE touched no row.
                    // Both run in one READ COMMITTED transaction.
                    if (allowUpdate)
                    {   // https://technet.microsoft.com/en-us/library/ms173763(SQL.90).aspx   PERFORM UPDATE OR INSERT
                        cmdSql = string.Format(
                        "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                        "BEGIN TRANSACTION;\r\n" +
                        "UPDATE {0} SET {1} WHERE {2}=@constraint1;\r\n" +
                        "IF @@ROWCOUNT = 0\r\n" +
                        "BEGIN\r\n" +
                        "   INSERT INTO {0} ({3}) VALUES ({4});\r\n" +
                        "END\r\n" +
                        "COMMIT TRANSACTION;", _tableName,
                            GetUpdatedColumns(), _normalizedPrimaryKeyName, GetColumns(""), GetColumns("@"));
                    }
                    else
                    {
                        // https://technet.microsoft.com/en-us/library/ms173763(SQL.90).aspx   PERFORM INSERT IF NOT EXISTS
                        cmdSql = string.Format(
                        "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                        "BEGIN TRANSACTION;\r\n" +
                        "IF NOT EXISTS (SELECT {1} FROM {0} WHERE {1} = @constraint1)\r\n" +
                        "BEGIN\r\n" +
                        "\tINSERT INTO {0} ({2}) VALUES({3});\r\n" +
                        "END\r\n" +
                        "COMMIT TRANSACTION;", _tableName,
                            _normalizedPrimaryKeyName, GetColumns(""), GetColumns("@"));
                    }

                    // @constraint1 carries the key read from obj and is used in either statement's
                    // key check.
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint1", obj));
                    return ExecuteCommand(cmdSql, parameters, connection) > 0;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return false;
        }

        /// <summary>
        /// Updates only the named columns of the row for obj's key. If the row is missing, the
        /// whole object is inserted instead; in that case the values map is not applied.
        /// </summary>
        public void SaveSingleObject(object obj, Dictionary<string, object> values)
        {
            var cmd = new StringBuilder();
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    if (!Exists(obj))
                    {
                        Save(obj);
                        return;
                    }

                    cmd.Append(string.Format("UPDATE {0} SET ", _tableName));
                    var parameters = new List<IDbDataParameter>();
                    // The SET parameters use @constraint0 to @constraintN-1 and the returned count
                    // is N, so the key parameter @constraintN cannot clash with them. Two values
                    // give @constraint0, @constraint1 and the key @constraint2.
                    var count = AddValuesToCmd(values, cmd, parameters, false);
                    cmd.AppendFormat(" WHERE {0} = @constraint{1}", _normalizedPrimaryKeyName, count);
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, string.Format("constraint{0}", count), obj));
                    ExecuteCommand(cmd.ToString(), parameters);
                    break;

                case CmtDbType.SqlServer:
                    cmd.AppendLine("SET TRANSACTION ISOLATION LEVEL READ COMMITTED;");
                    cmd.AppendLine("BEGIN TRANSACTION;");
                    cmd.Append(string.Format("UPDATE {0} SET ", _tableName));
                    var sqlParameters = new List<IDbDataParameter>();

                    var sqlCount = AddValuesToCmd(values, cmd, sqlParameters, false);
                    // The full object's values go in as parameters prefixed with "e", e.g. @eId.
                    // They feed the fallback INSERT below without colliding with the @constraint
                    // names.
                    sqlParameters.AddRange(GetParameterCollection(obj, "e"));
                    cmd.AppendFormat(" WHERE {0} = @constraint{1};", _normalizedPrimaryKeyName, sqlCount);
                    sqlParameters.Add(GetParameter(_normalizedPrimaryKeyName, string.Format("constraint{0}", sqlCount), obj));
                    cmd.AppendLine("IF @@ROWCOUNT = 0");
                    cmd.AppendLine("BEGIN");
                    cmd.Append(string.Format("   INSERT INTO {0}", _tableName));
                    cmd.Append('(');
                    cmd.Append(GetColumns(""));
                    cmd.Append(')');
                    cmd.Append("VALUES");
                    cmd.Append('(');
                    cmd.Append(GetColumns("@e"));
                    cmd.AppendLine(");");
                    cmd.AppendLine("END");
                    cmd.AppendLine("COMMIT TRANSACTION;");
                    ExecuteCommand(cmd.ToString(), sqlParameters);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int AddValuesToCmd(Dictionary<string, object> values, StringBuilder cmd, List<IDbDataParameter> parameters, bool first)
        {
            int count = 0;
            if (values != null)
            {
                foreach (var pair in values)
                {
                    if (first)
                    {
                        cmd.Append(',');
                    }
                    else if (count > 0)
                    {
                        cmd.Append(',');
                    }
                    cmd.AppendFormat(" {0}=@constraint{1} ", pair.Key, count);
                    parameters.Add(GetParameterWithValue(pair.Key, string.Format("constraint{0}", count), pair.Value));
                    count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Adds each amount to its column for the row with obj's key. On SQLite, a missing row is
        /// inserted from obj with no increments applied. On SQL Server, a missing row is inserted
        /// by the fallback INSERT using the "e" parameters.
        /// </summary>
        public void Increment(object obj, Dictionary<string, long> values)
        {
            var cmd = new StringBuilder();
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    if (!Exists(obj))
                    {
                        Save(obj);
                        return;
                    }

                    cmd.Append(string.Format("UPDATE {0} SET ", _tableName));
                    var parameters = new List<IDbDataParameter>();

                    // The increments are written into the SQL as numbers instead of parameters, so
                    // only the key needs a parameter.
                    AddValuesToCmdToIncrement(values, cmd);
                    cmd.AppendFormat(" WHERE {0} = @constraint", _normalizedPrimaryKeyName);
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                    ExecuteCommand(cmd.ToString(), parameters);
                    break;

                case CmtDbType.SqlServer:
                    cmd.AppendLine("SET TRANSACTION ISOLATION LEVEL READ COMMITTED;");
                    cmd.AppendLine("BEGIN TRANSACTION;");
                    cmd.Append(string.Format("UPDATE {0} SET", _tableName));
                    var sqlParameters = new List<IDbDataParameter>();

                    AddValuesToCmdToIncrement(values, cmd);
                    sqlParameters.AddRange(GetParameterCollection(obj, "e"));
                    cmd.AppendFormat(" WHERE {0} = @constraint;", _normalizedPrimaryKeyName);
                    sqlParameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", obj));
                    cmd.AppendLine();
                    cmd.AppendLine("IF @@ROWCOUNT = 0");
                    cmd.AppendLine("BEGIN");
                    cmd.Append(string.Format("   INSERT INTO {0}", _tableName));
                    cmd.Append('(');
                    cmd.Append(GetColumns(""));
                    cmd.Append(')');
                    cmd.Append("VALUES");
                    cmd.Append('(');
                    cmd.Append(GetColumns("@e"));
                    cmd.AppendLine(");");
                    cmd.AppendLine("END");
                    cmd.AppendLine("COMMIT TRANSACTION;");
                    ExecuteCommand(cmd.ToString(), sqlParameters);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds 1 to one column.
        /// </summary>
        public void Increment(object obj, string name)
        {
            Increment(obj, new Dictionary<string, long>
            {
                {name, 1}
            });
        }

        /// <summary>
        /// Produces " Hits = Hits + 1, Size = Size + 2048" for {Hits: 1, Size: 2048}. The long
        /// values are formatted straight into the text.
        /// </summary>
        private void AddValuesToCmdToIncrement(Dictionary<string, long> values, StringBuilder cmd)
        {
            var count = 0;
            if (values != null)
            {
                foreach (var pair in values)
                {
                    if (count > 0)
                    {
                        cmd.Append(',');
                    }
                    cmd.AppendFormat(" {0} = {0} + {1}", pair.Key, pair.Value);
                    count += 1;
                }
            }
        }

        private string GetUpdatedColumns()
        {
            var retVal = new StringBuilder();
            var first = "";
            var columns = GetColumns("").Split(',');
            var columnValues = GetColumns("@").Split(',');
            for (var i = 0; i < columns.Length; i++)
            {
                retVal.Append(first);
                retVal.Append(columns[i] + "=" + columnValues[i]);
                first = ", ";
            }
            return retVal.ToString();
        }

        private bool Exists(string column, object obj)
        {
            var cmd = string.Format("SELECT 1 from {0} WHERE {1}=@{1}", _tableName, column);
            using (var connection = GetConnection())
            {
                using (var command = _typeHelper.GetCommand(connection, cmd, null))
                {
                    try
                    {
                        command.Parameters.Add(GetParameter(column, column, obj));
                        return DoesRowExist(command);
                    }
                    finally
                    {
                        command.Parameters.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// The retry re-executes the same command object, so a retry after EnsureTable reuses this
        /// command text and its parameters.
        /// </summary>
        private bool DoesRowExist(IDbCommand command)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            reader.Close();
                            return true;
                        }
                        reader.Close();
                        return false;
                    }
                }
                catch (SQLiteException sqlException)
                {
                    if (sqlException.ErrorCode == 1)
                    {
                        EnsureTable();
                    }
                    throw;
                }
            }, "Database execute reader");
        }
        
        /// <summary>
        /// Runs a caller-supplied query and returns the first column of its first row. It is
        /// limited to SQL Server, and the check happens before any connection is opened.
        /// </summary>
        public V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters)
        {
            if (_dbType != CmtDbType.SqlServer)
            {
                throw new InvalidOperationException("ExecuteCustomQuery supported only for SqlServer");
            }

            return RetryExecuter.Execute(() => ExecuteSingleValueQuery<V>(query, parameters), "Execute single custom query");
        }

        /// <summary>
        /// Returns default(V) when the query yields no row. The cast is an unboxing conversion, so
        /// the column's runtime type must match V exactly, or V must be object. The connection is
        /// disposed in finally whether or not the read succeeds.
        /// </summary>
        private V ExecuteSingleValueQuery<V>(string query, Dictionary<string, object> parameters)
        {
            using (var command = _typeHelper.GetCommand())
            {
                var connection = command.Connection = GetConnection();
                try
                {
                    command.CommandText = query;

                    if (parameters != null)
                    {
                        foreach (var pair in parameters)
                        {
                            command.Parameters.Add(_typeHelper.GetParameter(pair.Key, pair.Value));
                        }
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        var value = default(V);
                        if (reader.Read())
                        {
                            value = (V)reader[0];
                        }

                        reader.Close();
                        return value;
                    }
                }
                finally
                {
                    command.Parameters.Clear();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Collects the first column of every row, with the same unboxing rule for T. In finally,
        /// the connection is disposed before the command and its parameters are cleared.
        /// </summary>
        private List<T> ExecuteValuesQuery<T>(string query, Dictionary<string, object> parameters)
        {
            IDbCommand command = _typeHelper.GetCommand();
            IDbConnection connection = null;
            var list = new List<T>();
            try
            {
                connection = command.Connection = GetConnection();
                command.CommandText = query;

                if (parameters != null)
                {
                    foreach (var pair in parameters)
                    {
                        command.Parameters.Add(_typeHelper.GetParameter(pair.Key, pair.Value));
                    }
                }

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add((T)reader[0]);
                    }
                    reader.Close();
                }
            }
            finally
            {
                connection?.Dispose();
                command.Parameters.Clear();
                command.Dispose();
            }

            return list;
        }

        /// <summary>
        /// Reports whether any table in the whole database holds at least one row, not only this
        /// class's table.
        /// </summary>
        public bool DoExistingTablesHaveData()
        {
            string existingDataCmd = null;
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    // Table names come from sqlite_master. With none, the answer is false before
                    // any count query is built.
                    var tables = RetryExecuter.Execute(() => ExecuteValuesQuery<string>("SELECT name FROM sqlite_master WHERE type='table'", null), "Get Table Names");
                    if (tables.Count == 0)
                        return false;
                    var cmd = new StringBuilder("SELECT SUM(RowCnt) AS TotalRows FROM ( ");
                    // For tables A and B this builds "SELECT SUM(RowCnt) AS TotalRows FROM (
                    // SELECT COUNT(*) AS RowCnt FROM A  UNION ALL SELECT COUNT(*) AS RowCnt FROM B
                    // )". UNION ALL keeps equal counts from being merged.
                    for (int i = 0; i < tables.Count; i++)
                    {
                        cmd.AppendFormat("SELECT COUNT(*) AS RowCnt FROM {0} ", tables[i]);
                        if (i < tables.Count - 1)
                        {
                            cmd.Append(" UNION ALL ");
                        }
                    }
                    cmd.Append(" )");
                    existingDataCmd = cmd.ToString();
                    break;

                case CmtDbType.SqlServer:
                    // Row counts come from catalog metadata rather than scanning each table.
                    // Filtering on index_id 0 or 1 counts each table's heap or clustered index
                    // once, not once per index. ISNULL turns an empty sum into 0 so the result is
                    // always a number.
                    existingDataCmd =
                        "SELECT ISNULL(SUM(x.RowCnt), 0) AS TotalRows\r\n" +
                        "FROM\r\n" +
                        "(\r\n" +
                        "    SELECT sc.name +'.'+ ta.name TableName\r\n" +
                        "    , SUM(pa.rows) RowCnt\r\n" +
                        "    FROM sys.tables ta\r\n" +
                        "    INNER JOIN sys.partitions pa\r\n" +
                        "    ON pa.OBJECT_ID = ta.OBJECT_ID\r\n" +
                        "    INNER JOIN sys.schemas sc\r\n" +
                        "    ON ta.schema_id = sc.schema_id\r\n" +
                        "    WHERE ta.is_ms_shipped = 0 AND pa.index_id IN (1,0)\r\n" +
                        "    GROUP BY sc.name,ta.name \r\n" +
                        ") x";
                    break;
            }

            // The query runs under a retry, and the total is read as a long.
            return RetryExecuter.Execute(() => ExecuteSingleValueQuery<long>(existingDataCmd, null), "All Tables Row Count") > 0;
        }
    }
    }
