/*
 * Maps objects of one entity type onto one database table, and reads, writes, counts and deletes
 * its rows on SQLite, SQL Server or PostgreSQL. Every statement is built as text from the
 * inherited table name, primary key column and property map, while values travel as provider
 * parameters made by the inherited type helper. Reads that may hit a missing table run inside
 * RetryExecuter. On SQLite's generic error they call EnsureTable and raise
 * ImmediateRetryIgnoreErrorException, so the call can run again once the table exists. Writes
 * branch per database type, because each engine words an insert-or-update differently. The static
 * members create and remove whole databases and need no instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using mireza.Common.Database;
using mireza.Common.Extensions;
using MelveVia.Grpc.Common.Constants;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Utilities;

namespace mireza.Common;

/// <summary>
/// Holds no state of its own: every argument goes to DbBase, and all methods read the inherited
/// _tableName, _normalizedPrimaryKeyName, _propertyInfoMap, _typeHelper and _dbType, so one
/// instance always addresses a single table of a single database type.
/// </summary>
public class DbAccess(CmtDbType dbType, string connectionString, string databaseName, Type type,
    bool inheritedMembers, bool ignoreCase = false) : DbBase(dbType, connectionString, databaseName, type,
    inheritedMembers, ignoreCase), IDbAccess
{
    /// <summary>
    /// Returns only the primary key values, wrapped in TableEntry, of rows that match every
    /// constraint by equality; with distinct set, duplicate keys collapse into one entry.
    /// </summary>
    public TableEntry[] GetEntries(Dictionary<string, object> constraints, bool distinct)
    {
        var builder = new StringBuilder();
        // With distinct false the first placeholder is empty, which only leaves a double space in
        // the statement.
        builder.AppendFormat("SELECT {0} {1} FROM {2}", distinct ? "DISTINCT" : string.Empty,
                _normalizedPrimaryKeyName, _tableName);

        // isOnFirst is true because nothing precedes the filter, so it opens with WHERE; null or
        // empty constraints add nothing, and every row's key is returned.
        var filter = BuildFilterField(constraints, true);
        var commandText = filter.Item1;
        var parameterDbDataParameters = filter.Item2;
        builder.Append(commandText);

        List<TableEntry> entries;
        // The connection is owned here and disposed only after the private GetEntries has read all
        // rows into the list.
        using (var connection = GetConnection())
        {
            entries = GetEntries(builder.ToString(), parameterDbDataParameters, connection);
        }

        return entries.ToArray();
    }

    /// <summary>
    /// get entries where name=valu(with parameters) ORDER BY
    /// </summary>
    /// <param name="constraints"></param>
    /// <param name="orderBy"></param>
    /// <returns></returns>
    public TableEntry[] GetEntriesOrdered(Dictionary<string, object> constraints, string orderBy)
    {
        var builder = new StringBuilder();
        builder.AppendFormat("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName);

        var filter = BuildFilterField(constraints, true);
        var commandText = filter.Item1;
        var parameterDbDataParameters = filter.Item2;
        builder.Append(commandText);

        // orderBy is appended as raw SQL text, not as a parameter, so it may name several columns
        // and directions, for example Date DESC, Id.
        builder.AppendFormat(" ORDER BY {0}", orderBy);

        List<TableEntry> entries;
        using (var connection = GetConnection())
        {
            entries = GetEntries(builder.ToString(), parameterDbDataParameters, connection);
        }

        return entries.ToArray();
    }

    /// <summary>
    /// Orders by columns of TO chosen by the caller while the column names travel as parameters.
    /// Each sort column becomes a run of CASE expressions, one per persistable property of TO, and
    /// only the one whose lowercased name equals the parameter is non-null.
    /// </summary>
    public TableEntry[] GetEntriesOrdered<TO>(Dictionary<string, object> constraints, List<SortColumn> sortColumns)
    {
        var builder = new StringBuilder();
        builder.AppendFormat("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName);

        var filter = BuildFilterField(constraints, true);
        var commandText = filter.Item1;
        var parameters = filter.Item2;
        builder.Append(commandText);

        if (sortColumns != null && sortColumns.AnyItems())
        {
            builder.Append(" ORDER BY ");
            for (var i = 0; i < sortColumns.Count; i ++)
            {
                // Parameter names are indexed by sort position, so they never collide with the
                // @value1, @value2 filter parameters already in the list.
                parameters.Add(_typeHelper.GetParameter($"@sortedColumn{i}", sortColumns[i].ColumnName.ToLower()));

                // Properties carrying NotPersistableAttribute have no column and are left out of
                // the CASE list; a property with no attributes at all is always kept.
                var properties = typeof(TO).GetProperties().Where(i =>
                {
                    if (i.CustomAttributes.Any())
                        return i.CustomAttributes.All(i => i.AttributeType != typeof(NotPersistableAttribute));

                    return true;
                }).ToArray();

                for (var j = 0; j < properties.Length; j++)
                {
                    // Example: TO has Id and Date, and sort column 0 is Date with SortDirection
                    // text DESC. This gives CASE WHEN @sortedColumn0 = 'id' THEN id END DESC, CASE
                    // WHEN @sortedColumn0 = 'date' THEN date END DESC. The first term is null for
                    // every row, so the rows sort by date.
                    builder.AppendFormat("CASE WHEN @sortedColumn{2} = '{0}' THEN {0} END {1}", properties[j].Name.ToLower(), sortColumns[i].SortDirection, i);
                    if (j + 1 < properties.Length)
                        builder.Append(", ");
                }
                // Separates the CASE runs of consecutive sort columns, so a later column only
                // breaks ties left by an earlier one.
                if (i + 1 < sortColumns.Count)
                    builder.Append(", ");
            }
        }

        List<TableEntry> entries;

        using (var connection = GetConnection())
        {
            entries = GetEntries(builder.ToString(), parameters, connection);
        }

        return entries.ToArray();
    }

    /// <summary>
    /// Turns key/value pairs into equality DbConstraints in list order and forwards them to the
    /// DbConstraint overload; a null list becomes an empty one, which selects every row.
    /// </summary>
    public IEnumerable<TO> GetObjectsDeferred<TO>(List<KeyValuePair<string, object>> constraints,
        Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
    {
        if (constraints == null)
            return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator,
                commandTimeout);

        var constraintsList = new List<DbConstraint>();

        foreach (var pair in constraints)
            constraintsList.Add(new DbConstraint
            {
                Name = pair.Key,
                Value = pair.Value
            });

        return GetObjectsDeferred<TO>(constraintsList, paging, useOrOperator, -1);
    }

    /// <summary>
    /// Same as the pair-list overload but takes a dictionary, so each column appears at most once;
    /// a null or omitted dictionary selects every row.
    /// </summary>
    public IEnumerable<TO> GetObjectsDeferred<TO>(Dictionary<string, object> constraints = null,
        Paging paging = null, bool useOrOperator = false, int commandTimeout = -1) where TO : new()
    {
        if (constraints == null)
            return GetObjectsDeferred<TO>(new List<DbConstraint>(), paging, useOrOperator,
                commandTimeout);

        return GetObjectsDeferred<TO>(
            constraints.Keys
                .Select(i =>
                    new DbConstraint
                    {
                        Name = i,
                        Value = constraints[i]
                    }).ToList(), paging, useOrOperator, -1);
    }

    /// <summary>
    /// An iterator: nothing runs until the result is enumerated, and the connection, command and
    /// reader stay open until enumeration ends or the enumerator is disposed. So every exception,
    /// the paging check below included, surfaces on the first MoveNext and not at the call.
    /// constraints must not be null; the other overloads pass an empty list in its place.
    /// </summary>
    public IEnumerable<TO> GetObjectsDeferred<TO>(List<DbConstraint> constraints, Paging paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where TO : new()
    {
        var parameters = new List<IDbDataParameter>();
        var query = new StringBuilder();
        // SELECT * returns every stored column, which SetRowValues later maps onto the properties
        // of TO.
        query.Append($"SELECT * FROM {_tableName}");

        if (constraints.Count > 0)
        {
            query.Append(" WHERE ");

            var separator = string.Empty;
            var collatingSequence = string.Empty;
            // Parameters are numbered from 1 in constraint order: @value1, @value2 and so on.
            var j = 1;

            foreach (var constraint in constraints)
            {
                query.Append(separator);
                // Only SQLite receives a COLLATE clause, and other database types ignore
                // CollatingSequence. The value is worked out again for each constraint, so a
                // constraint without a sequence gets none.
                if (_dbType == CmtDbType.Sqlite)
                {
                    collatingSequence = !string.IsNullOrEmpty(constraint.CollatingSequence)
                        ? $" COLLATE {constraint.CollatingSequence}"
                        : "";
                }

                // Operator is placed verbatim between the name and the parameter. Example: Name
                // Subject, Operator =, CollatingSequence NOCASE gives Subject=@value1 COLLATE
                // NOCASE.
                query.Append($"{constraint.Name}{constraint.Operator}@value{j}{collatingSequence}");
                // All constraints are joined with the same operator, so one call cannot mix AND
                // and OR.
                separator = useOrOperator ? " OR " : " AND ";

                parameters.Add(_typeHelper.GetParameter($"@value{j}", constraint.Value));
                j++;
            }
        }

        // Uses the same CASE-per-property ordering as GetEntriesOrdered<TO>, driven by
        // paging.SortColumns.
        if (paging != null && paging.SortColumns.AnyItems())
        {
            query.Append(" ORDER BY ");
            for (var i = 0; i < paging.SortColumns.Count; i ++)
            {
                parameters.Add(_typeHelper.GetParameter($"@sortedColumn{i}", paging.SortColumns[i].ColumnName.ToLower()));

                var properties = typeof(TO).GetProperties().Where(i =>
                {
                    if(i.CustomAttributes.Any())
                        return i.CustomAttributes.All(i => i.AttributeType != typeof(NotPersistableAttribute));

                    return true;
                }).ToArray();
                for (var j = 0; j < properties.Length; j++)
                {
                    query.AppendFormat("CASE WHEN @sortedColumn{2} = '{0}' THEN {0} END {1}", properties[j].Name.ToLower(), paging.SortColumns[i].SortDirection, i);
                    if (j + 1 < properties.Length)
                        query.Append(", ");
                }
                if (i + 1 < paging.SortColumns.Count)
                    query.Append(", ");
            }
        }

        // Paging needs both PageSize and PageNumber, and PageNumber counts from zero because the
        // offset is their product. Example: PageSize 20 and PageNumber 2 skip 40 rows and return
        // rows 41 to 60.
        if (paging?.PageSize != null && paging.PageNumber != null)
        {
            // SQL Server has no LIMIT/OFFSET syntax, so paging is refused there; SQLite and
            // PostgreSQL take the clause as written.
            if (_dbType == CmtDbType.SqlServer)
                throw new NotImplementedException("Paging only works for SQLITE DB.");

            query.Append(" LIMIT @pageSize OFFSET @skip");
            parameters.Add(_typeHelper.GetParameter("@pageSize", paging.PageSize));
            parameters.Add(_typeHelper.GetParameter("@skip", paging.PageSize * paging.PageNumber));
        }

        using (var connection = GetConnection())
        {
            using (var command = _typeHelper.GetCommand())
            {
                try
                {
                    command.Connection = connection;

                    command.CommandText = query.ToString();

                    if(commandTimeout != -1)
                        command.CommandTimeout = 1200;

                    // These parameter objects were built for this query alone; the finally block
                    // detaches them whether reading succeeds or throws.
                    foreach (var dbDataParameter in parameters)
                    {
                        command.Parameters.Add(dbDataParameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The new() constraint lets each row become a fresh TO, filled by
                            // SetRowValues and handed out before the next row is read.
                            var obj = new TO();
                            SetRowValues(obj, reader);
                            yield return obj;
                        }

                        reader.Close();
                    }
                }
                finally
                {
                    command.Parameters.Clear();
                }
            }
        }
    }

    /// <summary>
    /// use overload for optimal performance
    /// </summary>
    /// <param name="constraints"></param>
    /// <param name="paging"></param>
    /// <param name="commandTimeout"></param>
    /// <typeparam name="TO"></typeparam>
    /// <returns></returns>
    public List<TO> GetObjects<TO>(List<KeyValuePair<string, object>> constraints, Paging paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where TO : new()
    {
        // Null becomes an empty constraint list, which loads every row; otherwise each pair
        // becomes an equality constraint, in list order.
        if (constraints == null)
            return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

        var constraintsList = new List<DbConstraint>();

        foreach (var pair in constraints)
            constraintsList.Add(new DbConstraint
            {
                Name = pair.Key,
                Value = pair.Value
            });

        return GetObjects<TO>(constraintsList, paging, useOrOperator, commandTimeout);
    }

    /// <summary>
    /// Dictionary form of the same conversion, with one equality constraint per key.
    /// </summary>
    public List<TO> GetObjects<TO>(Dictionary<string, object> constraints = null, Paging paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where TO : new()
    {
        if (constraints == null)
            return GetObjects<TO>(new List<DbConstraint>(), paging, useOrOperator, commandTimeout);

        return GetObjects<TO>(
            constraints.Keys
                .Select(i =>
                    new DbConstraint
                    {
                        Name = i,
                        Value = constraints[i]
                    }).ToList(), paging, useOrOperator, commandTimeout);
    }

    /// <summary>
    /// Materialises the deferred query inside the retry lambda. ToList is what actually runs the
    /// query, so SQLite errors are raised here, where the catch can see them.
    /// </summary>
    public List<TO> GetObjects<TO>(List<DbConstraint> constraints, Paging paging = null,
        bool useOrOperator = false, int commandTimeout = -1) where TO : new()
    {
        return RetryExecuter.Execute(() =>
        {
            try
            {
                return GetObjectsDeferred<TO>(constraints, paging, useOrOperator, commandTimeout)
                    .ToList();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // Error code 1 is SQLite's generic error. EnsureTable is called for any such
                // error, but only a missing-table message becomes
                // ImmediateRetryIgnoreErrorException, whose message asks for a retry now that the
                // table exists; every other error is rethrown as it is.
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains("no such table:"))
                        throw new ImmediateRetryIgnoreErrorException(
                            "EnsureTable() called, Retry after table is created.", ex);
                }

                throw;
            }
        }, "Database get objects");
    }

    /// <summary>
    /// Returns the keys of every row in the table, with no filter, no parameters and no ORDER BY.
    /// </summary>
    public TableEntry[] GetAllEntries()
    {
        using (var connection = GetConnection())
        {
            var commandText = string.Format("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName);
            return GetEntries(commandText, new List<IDbDataParameter>(), connection).ToArray();
        }
    }

    /// <summary>
    ///     get entries where name=valu(with parameters)
    /// </summary>
    public TableEntry[] GetEntries(string name, string value)
    {
        // name is inserted as column text while value goes in as a parameter. Example: name Folder
        // and value Inbox give SELECT Id FROM T WHERE Folder=@value1 ORDER BY Folder, where Id is
        // the key column.
        var commandText =
            string.Format("SELECT {0} FROM {1} WHERE {2}=@value1 ORDER BY {2}", _normalizedPrimaryKeyName, _tableName,
                name);
        var parameterDbDataParameters = new List<IDbDataParameter> {_typeHelper.GetParameter("@value1", value)};
        using (var connection = GetConnection())
        {
            return GetEntries(commandText, parameterDbDataParameters, connection)
                .ToArray();
        }
    }

    /// <summary>
    /// Two equality conditions joined by AND; the results are ordered by the first column.
    /// </summary>
    public TableEntry[] GetEntries(string name, string value, string name2, string value2)
    {
        var commandText = string.Format("SELECT {0} FROM {1} WHERE {2}=@value1 AND {3}=@value2 ORDER BY {2}",
            _normalizedPrimaryKeyName, _tableName, name, name2);
        var parameterDbDataParameters = new List<IDbDataParameter>
        {
            _typeHelper.GetParameter("@value1", value),
            _typeHelper.GetParameter("@value2", value2)
        };
        using (var connection = GetConnection())
        {
            return GetEntries(commandText, parameterDbDataParameters, connection)
                .ToArray();
        }
    }

    /// <summary>
    /// Returns keys where name equals value and at least one of name2=value2 and name3=value3
    /// holds; the parentheses keep the OR from binding to the first condition.
    /// </summary>
    public TableEntry[] GetEntriesOr(string name, string value, string name2, string value2, string name3,
        string value3)
    {
        using (var connection = GetConnection())
        {
            var commandText =
                string.Format(
                    "SELECT {0} FROM {1}  WHERE ({2}=@value1) AND ({3}=@value2 OR {4}=@value3) ORDER BY {2}",
                    _normalizedPrimaryKeyName, _tableName, name, name2, name3);
            var parameterDbDataParameters = new List<IDbDataParameter>
            {
                _typeHelper.GetParameter("@value1", value),
                _typeHelper.GetParameter("@value2", value2),
                _typeHelper.GetParameter("@value3", value3)
            };
            return GetEntries(commandText, parameterDbDataParameters, connection).ToArray();
        }
    }

    /// <summary>
    /// Returns keys where name equals value and neither name2 equals value2 nor name3 equals
    /// value3. In SQL a NULL column never satisfies &lt;&gt;, so rows holding NULL in name2 or
    /// name3 are left out as well.
    /// </summary>
    public TableEntry[] GetEntriesNot(string name, string value, string name2, string value2, string name3,
        string value3)
    {
        var commandText =
            string.Format(
                "SELECT {0} FROM {1} WHERE ({2}=@value1) AND ({3}<>@value2 AND {4}<>@value3) ORDER BY {2}",
                _normalizedPrimaryKeyName, _tableName, name, name2, name3);
        var parameterDbDataParameters = new List<IDbDataParameter>
        {
            _typeHelper.GetParameter("@value1", value),
            _typeHelper.GetParameter("@value2", value2),
            _typeHelper.GetParameter("@value3", value3)
        };
        using (var connection = GetConnection())
        {
            return GetEntries(commandText, parameterDbDataParameters, connection).ToArray();
        }
    }

    public TableEntry[] GetEntriesNot(string name, string value, List<NameValueStringPair> values)
    {
        var commandText = new StringBuilder();
        commandText.Append(string.Format("SELECT {0} FROM {1}", _normalizedPrimaryKeyName, _tableName));
        var parameters = new List<IDbDataParameter> { _typeHelper.GetParameter("@value1", value) };
        commandText.Append(string.Format(" WHERE ({0}=@value1) AND (", name));

        var count = 2;
        var separator = string.Empty;
        foreach (var valuePair in values)
        {
            commandText.Append(separator);
            commandText.Append($"{valuePair.Name}<>@value{count}");
            parameters.Add(_typeHelper.GetParameter($"@value{count}", valuePair.Value));
            separator = " AND ";
            count++;
        }

        commandText.Append(string.Format(") ORDER BY {0}", name));

        using (var connection = GetConnection())
        {
            return GetEntries(commandText.ToString(), parameters, connection).ToArray();
        }
    }

    /// <summary>
    /// Shared reader for every key query: it runs commandText on the caller's connection, which it
    /// neither opens nor disposes, and returns column 0 of each row as TableEntry.Id. On a retry
    /// the same connection and the same parameter objects are used again.
    /// </summary>
    private List<TableEntry> GetEntries(string commandText,
        IEnumerable<IDbDataParameter> parameterDbDataParameters, IDbConnection connection)
    {
        return RetryExecuter.Execute(() =>
        {
            try
            {
                var entries = new List<TableEntry>();
                using (var command = _typeHelper.GetCommand())
                {
                    try
                    {
                        command.Connection = connection;
                        command.CommandText = commandText;
                        // CommandTimeout is given in seconds, so each attempt may run for up to
                        // two minutes.
                        command.CommandTimeout = 120;
                        foreach (var dbDataParameter in parameterDbDataParameters)
                        {
                            command.Parameters.Add(dbDataParameter);
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GetString(0) expects the key column to hold text, and every
                                // caller's SELECT puts the key first.
                                var entry = new TableEntry {Id = reader.GetString(0)};
                                entries.Add(entry);
                            }

                            reader.Close();
                        }
                    }
                    finally
                    {
                        // Detaching the parameters lets the same parameter objects be added to a
                        // fresh command if RetryExecuter runs the lambda again; an ADO.NET
                        // parameter cannot belong to two commands at once.
                        command.Parameters.Clear();
                    }
                }

                return entries;
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains("no such table:"))
                        throw new ImmediateRetryIgnoreErrorException(
                            "EnsureTable() called, Retry after table is created.", ex);
                }

                throw;
            }
        }, "Database read IDs");
    }


    /// <summary>
    ///     get entries where name=valu(with parameters)
    /// </summary>
    /// <param name="name"></param>
    /// <param name="messageSize"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public TableEntry[] GetEntries(string name, string messageSize, string value)
    {
        // Reads the key and the column named by messageSize for rows where name equals value; Size
        // is read with GetInt32, so that column must hold integers. The connection comes from
        // GetConnectionInternal inside the retry lambda, so each attempt gets it anew.
        return RetryExecuter.Execute(() =>
        {
            try
            {
                var entries = new List<TableEntry>();
                using (var connection = GetConnectionInternal())
                {
                    var commandText = string.Format("SELECT {0},{1} FROM {2} WHERE {3}=@value",
                        _normalizedPrimaryKeyName, messageSize, _tableName,
                        name);
                    using (var command = _typeHelper.GetCommand())
                    {
                        try
                        {
                            command.CommandText = commandText;
                            command.Connection = connection;
                            command.CommandTimeout = 120;
                            command.Parameters.Add(_typeHelper.GetParameter("@value", value));
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var entry = new TableEntry();
                                    entry.Id = reader.GetString(0);
                                    entry.Size = reader.GetInt32(1);
                                    entries.Add(entry);
                                }

                                reader.Close();
                            }
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                }

                return entries.ToArray();
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains("no such table:"))
                        throw new ImmediateRetryIgnoreErrorException(
                            "EnsureTable() called, Retry after table is created.", ex);
                }

                throw;
            }
        }, "Database get enties");
    }

    /// <summary>
    /// Reads the key, subject and date of one InternalMailMessage row. That table is named here
    /// directly and not through _tableName. Returns null when no row has the id.
    /// </summary>
    public PartialMailEntry GetPartialMailEntry(string id)
    {
        var value = id;
        return RetryExecuter.Execute(() =>
        {
            try
            {
                using (var connection = GetConnectionInternal())
                {
                    using (var command = _typeHelper.GetCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = "SELECT Id, InternalSubject, InternalDate " +
                                              "FROM InternalMailMessage WHERE Id=@value";
                        command.Parameters.Add(_typeHelper.GetParameter("@value", value));
                        try
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                PartialMailEntry mailEntry = null;
                                // Only the first row is read, and any further matches are ignored.
                                if (reader.Read())
                                    mailEntry = new PartialMailEntry
                                    {
                                        Id = reader.GetString(0),
                                        Subject = reader.GetString(1),
                                        Date = reader.GetDateTime(2)
                                    };
                                reader.Close();
                                return mailEntry;
                            }
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    // Same missing-table handling as elsewhere, written with the inherited
                    // constants in place of literal strings.
                    if (ex.Message.Contains(NO_SUCH_TABLE_ERROR))
                        throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                }

                throw;
            }
        }, "Database get partial mail entry");
    }

    /// <summary>
    ///     Deletes the entity where constraint is met
    /// </summary>
    /// <param name="value">The value.</param>
    public bool Delete(string value)
    {
        // Returns true when at least one row had the key; a key that is not stored returns false
        // and does not throw.
        var commandText = string.Format("DELETE FROM {0} WHERE {1}=@value", _tableName, _normalizedPrimaryKeyName);
        var parameterDbDataParameters = new List<IDbDataParameter> {_typeHelper.GetParameter("@value", value)};
        return ExecuteCommand(commandText, parameterDbDataParameters) != 0;
    }

    /// <summary>
    /// Deletes the entity ids that meet the constraints
    /// </summary>
    /// <param name="constraints"></param>
    public bool Delete(List<DbConstraint> constraints)
    {
        // The guard runs first, and once past it a non-empty list always makes BuildFilterField
        // emit a WHERE clause.
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));

        var commandText = new StringBuilder();
        commandText.Append($"DELETE FROM {_tableName}");
        var filter = BuildFilterField(constraints, true);
        var command = filter.Item1;

        var parameters = filter.Item2;
        commandText.Append(command);
        return ExecuteCommand(commandText.ToString(), parameters) != 0;
    }

    /// <summary>
    /// Deletes rows whose key is in ids and that also meet every constraint, splitting ids into
    /// chunks so each IN list stays bounded. All chunks run in one transaction that is committed
    /// only after the last one, so a failure part-way leaves no chunk deleted.
    /// </summary>
    public void BulkDelete(IEnumerable<DbConstraint> constraints, IEnumerable<string> ids, int batchSize = 1000)
    {
        ThrowIf.Argument.IsEmpty(constraints, nameof(constraints));
        ThrowIf.Argument.IsEmpty(ids, nameof(ids));

        // isOnFirst is false because the filter follows the IN clause and therefore starts with
        // AND. The same parameter list serves every chunk.
        var filter = BuildFilterField(constraints, false);
        var command = filter.Item1;
        var parameters = filter.Item2;

        using (var connection = GetConnection())
        {
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var idSet in ids.ChunkItems(batchSize))
                {
                    var escapedIds = idSet.Select(id => id?.Replace("'", "''"));
                    var commandText = $"DELETE FROM {_tableName} WHERE {_normalizedPrimaryKeyName} IN ('{string.Join("','", escapedIds)}') {command}";
                    ExecuteCommand(connection, transaction, commandText, parameters);
                }

                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Counts rows matching all constraints, or the whole table when the list is null or empty.
    /// Unlike the readers above, it has no retry and no missing-table handling.
    /// </summary>
    public int Count(List<DbConstraint> constraints)
    {
        var query = new StringBuilder();
        query.Append($"SELECT COUNT(*) FROM {_tableName}");

        var filter = BuildFilterField(constraints, true);
        var command1 = filter.Item1;
        var parameters = filter.Item2;
        query.Append(command1);

        using (var connection = GetConnection())
        {
            using (var command = _typeHelper.GetCommand())
            {
                command.Connection = connection;

                command.CommandText = query.ToString();

                foreach (var dbDataParameter in parameters)
                {
                    command.Parameters.Add(dbDataParameter);
                }

                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        int result;
                        // COUNT(*) always yields one row, so the zero branch only covers a reader
                        // that returns none.
                        if (reader.Read())
                        {
                            result = reader.GetInt32(0);
                        }
                        else
                        {
                            result = 0;
                        }

                        reader.Close();

                        return result;
                    }
                }
                finally
                {
                    command.Parameters.Clear();
                }
            }
        }
    }

    /// <summary>
    ///     Loads the object specified
    /// </summary>
    public bool Load(object obj, string value)
    {
        // Fills obj from the row whose key equals value and returns whether such a row existed;
        // obj is left as it was when none did. The text passed to RetryExecuter names the type and
        // the key.
        return RetryExecuter.Execute(() =>
        {
            try
            {
                using (var connection = GetConnectionInternal())
                {
                    return LoadInternal(_normalizedPrimaryKeyName, value, obj, connection);
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains("no such table:"))
                        throw new ImmediateRetryIgnoreErrorException(
                            "EnsureTable() called, Retry after table is created.", ex);
                }

                throw;
            }
        }, "Database load [" + obj.GetType().FullName + "], Constraint: " + _normalizedPrimaryKeyName + " = " + value);
    }

    /// <summary>
    ///     Loads the property/properties specified in osts
    ///     constraint_name must be the primary key
    /// </summary>
    public bool LoadExplicit(object obj, string value)
    {
        // Same as Load, but reads only the columns listed by GetOrBuildReadColumnsQuery, not
        // SELECT *.
        return RetryExecuter.Execute(() =>
        {
            try
            {
                using (var connection = GetConnectionInternal())
                {
                    return LoadInternalExplicit(_normalizedPrimaryKeyName, value, obj, connection);
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains("no such table:"))
                        throw new ImmediateRetryIgnoreErrorException(
                            "EnsureTable() called, Retry after table is created.", ex);
                }

                throw;
            }
        }, "Database load [" + obj.GetType().FullName + "], Constraint: " + _normalizedPrimaryKeyName + " = " + value);
    }

    private bool LoadInternalExplicit(string name, string value, object obj, IDbConnection connection)
    {
        var commandText = string.Format("SELECT {0} FROM {1} WHERE {2}=@value",
            GetOrBuildReadColumnsQuery(),
            _tableName, name);
        return LoadInternalExecution(value, obj, connection, commandText);
    }

    private bool LoadInternal(string name, string value, object obj, IDbConnection connection)
    {
        var commandText = string.Format("SELECT * FROM {0} WHERE {1}=@value", _tableName, name);
        return LoadInternalExecution(value, obj, connection, commandText);
    }

    private bool LoadInternalExecution(string value, object obj, IDbConnection connection,
        string commandText)
    {
        var result = false;
        using (var command = _typeHelper.GetCommand())
        {
            try
            {
                command.Connection = connection;
                command.CommandText = commandText;
                command.Parameters.Add(_typeHelper.GetParameter("@value", value));

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = true;
                        SetRowValues(obj, reader);
                    }

                    reader.Close();
                }
            }
            finally
            {
                command.Parameters.Clear();
            }
        }

        return result;
    }

    /// <summary>
    ///     Loads the property/properties specified in osts
    /// </summary>
    public object LoadSingleValue(string name, object obj)
    {
        // Returns the raw value of one column of the row whose key matches: null when no row
        // exists, otherwise whatever the reader holds, which is DBNull.Value for a stored NULL.
        var columnName = name;
        var value = obj;
        return RetryExecuter.Execute(() =>
        {
            try
            {
                using (var connection = GetConnectionInternal())
                {
                    // name is inserted as column text; obj is handed to GetParameter to build the
                    // key parameter.
                    var commandText = string.Format("SELECT {0} FROM {1} WHERE {2}=@constraint",
                        columnName, _tableName, _normalizedPrimaryKeyName);
                    using (var command = _typeHelper.GetCommand())
                    {
                        try
                        {
                            command.Connection = connection;
                            command.CommandText = commandText;
                            command.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, "constraint", value));

                            using (var reader = command.ExecuteReader())
                            {
                                object result = null;
                                if (reader.Read()) result = reader[0];

                                reader.Close();

                                return result;
                            }
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains(NO_SUCH_TABLE_ERROR))
                        throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, ex);
                }

                throw;
            }
        }, "Database load single value");
    }

    /// <summary>
    ///     examine columns on the entity and create columns/indices as needed
    /// </summary>
    public void CheckSchema()
    {
        // An empty column list means the table does not exist yet, so the method returns without
        // touching the schema.
        var columnNames = GetExistingColumnNames(_tableName);
        if (columnNames.Count == 0)
            return;

        IDbTransaction transaction = null;
        try
        {
            var columnsToAdd = new List<string>();
            var newIndicies = new Dictionary<string, SortedList<int, string>>(); // property name, rest of index query
            var existingIndicesMultiColumn = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // set of property names with multicolumn indicies
            var newIndiciesMultiColumn = new HashSet<string>(StringComparer.OrdinalIgnoreCase); //set of newIndicies property names
            // For each mapped property whose column is missing, an ALTER TABLE ADD is queued, plus
            // its single-column index. Multi-column index membership is recorded separately for
            // new and for existing columns, so an index spanning both can be rebuilt below.
            foreach (var cmtPropertyInfo in _propertyInfoMap.Values)
            {
                var field = cmtPropertyInfo;
                // The stored names were lowercased with the invariant culture, so the property
                // name is lowercased the same way before comparing.
                if (!columnNames.Contains(field.PropertyInfo.Name.ToLowerInvariant()))
                {
                    columnsToAdd.Add($"ALTER TABLE {_tableName} ADD {BuildFieldSchema(field, _dbType, _tableName)}");

                    if (field.HasIndex)
                        columnsToAdd.Add(
                            $"CREATE INDEX {field.PropertyInfo.Name}_{_tableName}_Index ON {_tableName} ({field.PropertyInfo.Name});");

                    if (field.HasMultiColumnIndex)
                    {
                        CheckPropertyForMultiColumnIndex(field, newIndicies, newIndiciesMultiColumn);
                    }
                }
                else if (field.HasMultiColumnIndex)
                {
                    CheckPropertyForMultiColumnIndex(field, newIndicies, existingIndicesMultiColumn);
                }
            }

            // Each SortedList orders an index's columns by their integer key, so string.Join lists
            // them in that order; an entry with no columns is skipped.
            foreach (var pair in newIndicies)
            {
                if (pair.Value == null || pair.Value.Values.Count <= 0)
                    continue;

                // An index holding both existing and newly added columns is dropped first, then
                // recreated with its full column list. SQL Server's DROP INDEX needs the table
                // name, while SQLite and PostgreSQL take the index name alone. Example: key Sender
                // on table Mail gives the index name Sender_Mail_Index.
                if (existingIndicesMultiColumn.Contains(pair.Key) && newIndiciesMultiColumn.Contains(pair.Key))
                {
                    columnsToAdd.Add(_dbType != CmtDbType.SqlServer
                        ? $"DROP INDEX {pair.Key}_{_tableName}_Index;"
                        : $"DROP INDEX {pair.Key}_{_tableName}_Index ON {_tableName};");

                    columnsToAdd.Add(
                        $"CREATE INDEX {pair.Key}_{_tableName}_Index ON {_tableName} ({string.Join(",", pair.Value.Values)});");
                }
                else
                {
                    columnsToAdd.Add(
                        $"CREATE INDEX {pair.Key}_{_tableName}_Index ON {_tableName} ({string.Join(",", pair.Value.Values)});");
                }
            }

            // When nothing is missing, no connection or transaction is opened.
            if (columnsToAdd.Count <= 0)
                return;

            // All statements share one transaction, so the ALTERs and index changes are applied
            // together or, on failure, rolled back together.
            using (var connection = GetConnection())
            {
                transaction = connection.BeginTransaction();
                foreach (var add in columnsToAdd) ExecuteCommand(connection, transaction, add);

                transaction.Commit();
                transaction.Dispose();
            }
        }
        catch (Exception e)
        {
            // Rollback errors are swallowed, so the DatabaseException below carries the text of
            // the first failure; only its message is kept, not the exception object.
            if (transaction != null)
                try
                {
                    transaction.Rollback();
                }
                catch (Exception)
                {
                    /*Ignore errors*/
                }

            throw new DatabaseException($"Unable to update schema. {e.Message}");
        }
    }

    private List<string> GetExistingColumnNames(string tableName)
    {
        try
        {
            var commandText = _dbType == CmtDbType.Sqlite
                ? $"PRAGMA table_info('{tableName}')"
                : $"SELECT column_name,* FROM INFORMATION_SCHEMA.COLUMNS where table_name = '{tableName}'";

            var columnName = _dbType == CmtDbType.Sqlite ? "name" : "column_name";

            using (var connection = GetConnection())
            {
                var columnNames = new List<string>();
                using (var command = _typeHelper.GetCommand())
                {
                    command.Connection = connection;
                    command.CommandText = commandText;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read()) columnNames.Add(reader[columnName].ToString().ToLowerInvariant());
                        reader.Close();
                    }
                }

                return columnNames;
            }
        }
        catch (Exception e)
        {
            // Any failure, a connection error included, is rethrown as DatabaseException with the
            // original message appended.
            throw new DatabaseException($"Unable to get column names. {e.Message}");
        }
    }

    /// <summary>
    ///     Used by DBMaintenanceExecutor
    /// </summary>
    /// <param name="appName"></param>
    /// <returns></returns>
    public static bool RemoveDatabase(CmtDbType dbType, string connectionString, string appName)
    {
        var result = false;
        // For SQLite this connection object is created but never opened; only the other branch
        // uses it.
        using (var connection = DbTypeHelperFactory.Get(dbType).GetConnection())
        {
            string commandText = null;
            if (dbType == CmtDbType.Sqlite)
            {
                // Pooled SQLite connections can keep the file open, so every pool is cleared
                // before the file is deleted. A file that is not there is not treated as an error.
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                
                var fileName = connectionString.GetDataLocation();
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    File.Delete(fileName);
            }
            else
            {
                // The name goes in as @appName, and QUOTENAME turns it into a quoted identifier
                // inside the dynamic DROP DATABASE, because a DROP statement cannot take a
                // parameter as the database name. Nothing happens when no such database exists.
                commandText =
                    "if exists(select * from sys.databases where name = @appName) " +
                    "begin declare @sql nvarchar(max) = N'drop database ' + QUOTENAME(@appName); exec(@sql); end";

                // Pools are cleared and the connection goes to master with pooling off, because a
                // database cannot be dropped while a connection still has it as its current
                // database.
                System.Data.SqlClient.SqlConnection.ClearAllPools();
                
                connection.ConnectionString = connectionString + ";Initial Catalog=master;Pooling=false";
                connection.Open();
                using (var command = DbTypeHelperFactory.Get(dbType).GetCommand(connection, commandText))
                {
                    command.Parameters.Add(DbTypeHelperFactory.Get(dbType).GetParameter("@appName", appName));
                    command.ExecuteNonQuery();
                }
            }

            // Any exception propagates, so the method returns true whenever it returns at all.
            result = true;
        }

        return result;
    }

    /// <summary>
    ///     Used by DBMaintenanceExecutor
    /// </summary>
    public static bool CreateDatabase(CmtDbType dbType, string connectionString, string appName)
    {
        var result = false;
        // Here the connection string is given at creation, and on the server branch the command
        // runs against the database that string names.
        using (var connection = DbTypeHelperFactory.Get(dbType).GetConnection(connectionString))
        {
            if (connection is System.Data.SQLite.SQLiteConnection)
            {
                var fileName = connectionString.GetDataLocation();
                // An existing SQLite file is kept as it is, so repeated calls leave it untouched.
                if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName))
                    System.Data.SQLite.SQLiteConnection.CreateFile(fileName);
            }
            else
            {
                // The database is created only when absent, again through QUOTENAME in dynamic
                // SQL; AUTO_CLOSE OFF keeps it open between connections.
                var commandText =
                    "IF NOT EXISTS(SELECT * FROM sys.databases WHERE NAME = @appName) BEGIN " +
                    "DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@appName) + N'; ALTER DATABASE ' + QUOTENAME(@appName) + N' SET AUTO_CLOSE OFF;'; " +
                    "EXEC(@sql); END";
                connection.Open();
                using (var command = DbTypeHelperFactory.Get(dbType).GetCommand(connection, commandText))
                {
                    command.Parameters.Add(DbTypeHelperFactory.Get(dbType).GetParameter("@appName", appName));
                    command.ExecuteNonQuery();
                }
            }

            result = true;
        }

        return result;
    }

    /// <summary>
    ///     Exists the specified value.
    /// </summary>
    /// <param name="obj">The value.</param>
    public bool Exists(object obj)
    {
        return ExistsInternal(obj);
    }

    /// <summary>
    ///     Saves/updates the entity, (id and content must be populated)
    /// </summary>
    public bool Save(object obj, IDbConnection connection = null)
    {
        // Insert-only save: an existing row with the same key is not overwritten.
        return Save(obj, false, connection);
    }

    /// <summary>
    /// Fields must have a vlaue, use SaveSingleObject
    /// </summary>
    /// <param name="objects"></param>
    /// <param name="field"></param>
    public void BulkUpdate(Dictionary<string, Dictionary<string, object>> objects, string field)
    {
        // Each outer key is the value of field that picks a row, and its dictionary holds the
        // columns to set. All rows go into one batch of UPDATE statements run by a single
        // ExecuteCommand.
        if (objects == null || objects.Count == 0)
            return;

        var query = new StringBuilder();

        var parameters = new List<IDbDataParameter>();

        // j numbers the value parameters across all rows, and pair.index numbers the row filters,
        // so every name stays unique within the batch.
        var j = 0;

        foreach (var pair in objects.Keys.Select((key, index) => new { key, index }))
        {
            query.Append($"UPDATE {_tableName} SET ");
            var separator = "";
            // A value that is no column of the table (a NotPersistable property) has no parameter
            // to set it from, so it is left out rather than breaking the statement.
            foreach (var columnName in objects[pair.key].Keys.Where(_propertyInfoMap.ContainsKey))
            {
                var value = objects[pair.key][columnName];
                query.Append(separator);
                // A null value becomes a NULL literal and takes no parameter.
                if (value == null)
                {
                    query.Append($"{columnName} = NULL");
                    separator = ",";
                    continue;
                }
                var type = value.GetType().Name;
                if (type == "String" || type == "List`1")
                {
                    // Blank strings are written inline as a quoted literal, not through a
                    // parameter.
                    if (string.IsNullOrWhiteSpace($"{value}"))
                    {
                        query.Append($"{columnName} = '{value}'");
                    }
                    else
                    {
                        query.Append($"{columnName} = @p{j}");
                        parameters.Add(GetParameterWithValue(columnName, "p" + j, value));
                        j++;
                    }
                }
                else
                {
                    query.Append($"{columnName} = @p{j}");
                    parameters.Add(GetParameterWithValue(columnName, "p" + j, value));
                    j++;
                }

                separator = ",";
            }

            // Example: objects {a: {Status: 1, Note: null}} with field Id give UPDATE T SET Status
            // = @p0,Note = NULL WHERE Id = @f0; with @p0 = 1 and @f0 = a.
            query.Append($" WHERE {field} = @f{pair.index};");

            parameters.Add(GetParameterWithValue(field, "f" + pair.index, pair.key));
        }

        ExecuteCommand(query.ToString(), parameters);
    }

    /// <summary>
    /// Fields must have a vlaue, use SaveSingleObject
    /// </summary>
    /// <param name="valuesToSet"></param>
    /// <param name="field"></param>
    /// <param name="value"></param>
    public void BulkUpdate(Dictionary<string, object> valuesToSet, string field = null, string value = null)
    {
        // Sets the same values on every row whose field equals value. With field null no WHERE
        // clause is added, and every row in the table is updated.
        if (valuesToSet == null || valuesToSet.Count == 0)
            return;

        var query = new StringBuilder();

        query.Append($"UPDATE {_tableName} SET ");

        var parameters = new List<IDbDataParameter>();

        var separator = "";

        foreach (var columnName in valuesToSet.Keys)
        {
            query.Append(separator);
            // Each value parameter is named after its column, for example Status=@Status; when
            // GetParameterWithValue returns null, no parameter is added.
            query.Append($"{columnName}=@{columnName}");
            separator = ",";

            var parameter = GetParameterWithValue(columnName, columnName, valuesToSet[columnName]);

            if (parameter != null)
                parameters.Add(parameter);
        }

        if (field != null)
        {
            // The filter parameter takes an f prefix so it cannot clash with a SET parameter for
            // the same column: field Id gives WHERE Id = @fId.
            query.Append($" WHERE {field} = @f{field}");

            parameters.Add(GetParameterWithValue(field, "f" + field, value));
        }

        ExecuteCommand(query.ToString(), parameters);
    }

    /// <summary>
    /// Creates the rows in the database with their default values
    /// </summary>
    /// <param name="objects"></param>
    public void BulkInsert(List<Dictionary<string, object>> objects)
    {
        // SQLite and PostgreSQL insert row by row inside one transaction; every other type goes
        // through SqlBulkCopy from an in-memory DataTable.
        if (_dbType == CmtDbType.Sqlite || _dbType == CmtDbType.PostgreSql)
        {
            EnsureTable();

            using (var connection = GetConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    // Each row builds its own statement from those of its keys that are mapped
                    // columns, so rows may carry different column sets, and a stored row with the
                    // same key is replaced.
                    foreach (var o in objects)
                    {
                        var commandText = ReplaceRowCommand(o.Keys.Where(_propertyInfoMap.ContainsKey).ToList()); // the row's own columns
                        var parameters = new List<IDbDataParameter>();

                        foreach (var item in o)
                            parameters.Add(GetParameterWithValue(item.Key, item.Key, item.Value));

                        ExecuteCommand(connection, transaction, commandText, parameters);
                    }

                    transaction.Commit();
                }
            }
        }
        else
        {
            using (var table = new DataTable(_tableName + "Temp"))
            {
                try
                {
                    // The DataTable has every mapped column with its resolved type, so a column
                    // that a row does not supply stays DBNull.
                    foreach (var p in _propertyInfoMap.Values)
                        table.Columns.Add(p.PropertyInfo.Name, p.ResolvedType);


                    foreach (var o in objects)
                    {
                        var row = table.NewRow();

                        foreach (var key in o.Keys)
                        {
                            // GetParameterWithValue converts each value as it would for a
                            // parameter, and only its Value is copied into the row.
                            var dataParameter = GetParameterWithValue(key, key, o[key]);

                            if (dataParameter != null)
                                row[key] = dataParameter.Value;
                        }

                        table.Rows.Add(row);
                    }

                    // The bulk copy opens its own SqlConnection from the raw connection string,
                    // with its own transaction, so a failed attempt commits nothing before it is
                    // retried.
                    RetryExecuter.Execute(() =>
                    {
                        using (var sqlConnection = new System.Data.SqlClient.SqlConnection(_connectionString))
                        {
                        sqlConnection.Open();
                        using (var sqlTransaction = sqlConnection.BeginTransaction())
                        using (var sqlBulk = new System.Data.SqlClient.SqlBulkCopy(sqlConnection, System.Data.SqlClient.SqlBulkCopyOptions.Default, sqlTransaction))
                        {
                            // Allows 60 seconds per copy and sends rows in batches of 500; because
                            // every column is mapped by name, the column order of the table does
                            // not matter.
                            sqlBulk.BulkCopyTimeout = 60;
                            sqlBulk.BatchSize = 500;
                            foreach (DataColumn column in table.Columns)
                                sqlBulk.ColumnMappings.Add(column.ColumnName, column.ColumnName);

                            sqlBulk.DestinationTableName = _tableName;
                            sqlBulk.WriteToServer(table);
                            sqlTransaction.Commit();
                        }
                        }
                    }, "Bulk SQL insert", false);
                }
                finally
                {
                    table?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Creates the rows in the database with their default values
    /// </summary>
    /// <param name="ids"></param>
    /// <param name="values"></param>
    /// <param name="defaultValuesObject"></param>
    public void BulkInsert(List<string> ids, Dictionary<string, object> values, object defaultValuesObject)
    {
        // Every id gets a row with the same values: columns named in values take those, the key
        // takes the id, and all other columns take what GetParameter produces from
        // defaultValuesObject.
        if (_dbType == CmtDbType.Sqlite || _dbType == CmtDbType.PostgreSql)
        {
            EnsureTable();

            var parameters = new List<IDbDataParameter>();
            var columnNames = new List<string>();
            var columnNamesHash = new HashSet<string>(values.Keys) {_primaryKeyName};

            // The parameters for all non-key columns are built once and reused for every id.
            foreach (var p in _propertyInfoMap.Values)
            {
                columnNames.Add(p.PropertyInfo.Name);

                if (_primaryKeyName != p.PropertyInfo.Name)
                {
                    parameters.Add(
                        !columnNamesHash.Contains(p.PropertyInfo.Name)
                        ? GetParameter(p.PropertyInfo.Name, p.PropertyInfo.Name, defaultValuesObject)
                        : GetParameterWithValue(p.PropertyInfo.Name, p.PropertyInfo.Name, values[p.PropertyInfo.Name]));
                }
            }

            // A placeholder key parameter goes to index 0 after the loop, so the loop below can
            // swap in each id by position.
            parameters.Insert(0, GetParameterWithValue(_primaryKeyName, _primaryKeyName, string.Empty));

            var commandText = ReplaceRowCommand(columnNames); // one statement for every row

            using (var connection = GetConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var o in ids)
                    {
                        parameters[0] = GetParameterWithValue(_primaryKeyName, _primaryKeyName, o);

                        // The same parameter objects are passed to every statement in the
                        // transaction, and only index 0 changes between them.
                        ExecuteCommand(connection, transaction, commandText, parameters);
                    }

                    transaction.Commit();
                }
            }

            return;
        }

        // On this path the defaults are resolved once, and then each row gets the id, the given
        // values and the defaults.
        using (var table = new DataTable(_tableName + "Temp"))
        {
            var defaultValues = new Dictionary<string, object>();
            // The key is in the set, so it never receives a default and is set from the id below.
            var columnNamesHash = new HashSet<string>(values.Keys) {_primaryKeyName};

            foreach (var p in _propertyInfoMap.Values)
            {
                table.Columns.Add(p.PropertyInfo.Name, p.ResolvedType);

                if (!columnNamesHash.Contains(p.PropertyInfo.Name))
                    defaultValues.Add(p.PropertyInfo.Name,
                        GetParameter(p.PropertyInfo.Name, p.PropertyInfo.Name, defaultValuesObject).Value);
            }

            foreach (var id in ids)
            {
                var row = table.NewRow();
                row[_primaryKeyName] = id;

                foreach (var key in values.Keys)
                    row[key] = GetParameterWithValue(key, key, values[key]).Value;

                foreach (var key in defaultValues.Keys)
                    row[key] = defaultValues[key];

                table.Rows.Add(row);
            }

            // There is no explicit transaction and no retry here: SqlBulkCopy built from a
            // connection string opens and manages its own connection.
            using (var bulkCopy = new System.Data.SqlClient.SqlBulkCopy(_connectionString))
            {
                bulkCopy.BulkCopyTimeout = 60;
                bulkCopy.BatchSize = 500;
                foreach (DataColumn column in table.Columns)
                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);

                bulkCopy.DestinationTableName = _tableName;
                bulkCopy.WriteToServer(table);
            }
        }
    }

    /// <summary>
    /// Deletes the table and creates fresh one
    /// </summary>
    public void Recreate()
    {
        // The table is dropped only when Exists() reports it, and then EnsureTable builds it from
        // the current mapping.
        if (Exists())
        {
            var commandText = string.Format(CultureInfo.InvariantCulture, "DROP TABLE {0}", _tableName);

            ExecuteCommand(commandText, new List<IDbDataParameter>());
        }

        EnsureTable();
    }

    /// <summary>
    /// Creates a row with id and updates a single field
    /// </summary>
    public void SaveSingleObject(object obj, string name, object value)
    {
        // Wraps the one column and its value into the dictionary overload.
        SaveSingleObject(obj, new Dictionary<string, object> { { name, value } });
    }

    /// <summary>
    ///     Saves/updates the entity, (id and content must be populated)
    /// </summary>
    public bool Save(object obj, bool allowUpdate, IDbConnection connection = null)
    {
        //create a collection  of parameters to use in either insert or update statements
        var parameterCollection = GetParameterCollection(obj);

        // Every branch sends the parameters from GetParameterCollection(obj); only the shape of
        // the statement differs per database type.
        switch (_dbType)
        {
            case CmtDbType.Sqlite:
                // Without allowUpdate, an existing key makes the save return false. Otherwise
                // INSERT OR REPLACE overwrites the whole row, and this branch always reports true.
                if (!allowUpdate && ExistsInternal(obj)) 
                    return false;

                var commandText1 = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", _tableName,
                    GetColumns(""), GetColumns("@"));
                ExecuteCommand(commandText1, parameterCollection, connection);

                return true;

            case CmtDbType.SqlServer:
                var commandText = string.Empty;
                // With allowUpdate the row is updated and, when @@ROWCOUNT shows that none
                // matched, inserted. Without it the insert runs only when no row has the key. The
                // result is true when any row was affected, so an insert skipped for an existing
                // key returns false.
                if (allowUpdate)
                    commandText = string.Format(
                        "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                        "BEGIN TRANSACTION;\r\n" +
                        "UPDATE {0} SET {1} WHERE {2}=@constraint1;\r\n" +
                        "IF @@ROWCOUNT = 0\r\n" +
                        "BEGIN\r\n" +
                        "   INSERT INTO {0} ({3}) VALUES ({4});\r\n" +
                        "END\r\n" +
                        "COMMIT TRANSACTION;", _tableName, BuildSetString(),
                        _normalizedPrimaryKeyName, GetColumns(""), GetColumns("@"));
                else
                    commandText = string.Format(
                        "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                        "BEGIN TRANSACTION;\r\n" +
                        "IF NOT EXISTS (SELECT {1} FROM {0} WHERE {1} = @constraint1)\r\n" +
                        "BEGIN\r\n" +
                        "\tINSERT INTO {0} ({2}) VALUES({3});\r\n" +
                        "END\r\n" +
                        "COMMIT TRANSACTION;", _tableName, _normalizedPrimaryKeyName,
                        GetColumns(""), GetColumns("@"));

                // @constraint1 carries the key taken from obj for the WHERE and NOT EXISTS
                // conditions.
                parameterCollection.Add(GetParameter(_normalizedPrimaryKeyName, "constraint1", obj));

                return ExecuteCommand(commandText, parameterCollection, connection) > 0;
            case CmtDbType.PostgreSql:
                // With allowUpdate, every column is overwritten from the proposed row on a key
                // conflict. Without it the conflict does nothing, zero rows are affected, and
                // false is returned.
                return ExecuteCommand(PostgreSqlUpsert(GetColumns(""), GetColumns("@"), allowUpdate ? ExcludedSet(GetColumns("")) : null), parameterCollection, connection) > 0;
            default:
                // Any other database type is rejected.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Updates the databse row with the id with a value
    /// </summary>
    public void SaveSingleObject(object obj, Dictionary<string, object> values)
    {
        // Sets only the given columns on the row with obj's key, creating the row when it is
        // absent; the three database branches reach this in different ways.
        var builder = new StringBuilder();
        switch (_dbType)
        {
            case CmtDbType.Sqlite:
                if (!ExistsInternal(obj))
                {
                    // A missing SQLite row is written from obj's own properties by Save, and
                    // values is not applied on this path.
                    Save(obj);
                }
                else
                {
                    builder.Append($"UPDATE {_tableName} SET ");

                    var parameters = new List<IDbDataParameter>();

                    // BuildParameterString returns how many values it used, and that count numbers
                    // the key parameter. Example: values {Status: 2, Flag: true} give SET
                    // Status=@constraint0, Flag=@constraint1 WHERE Id = @constraint2.
                    var pCount = BuildParameterString(values, builder, parameters);
                    builder.AppendFormat(" WHERE {0} = @constraint{1}", _normalizedPrimaryKeyName, pCount);

                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, $"constraint{pCount}", obj));
                    ExecuteCommand(builder.ToString(), parameters);
                }

                break;
            case CmtDbType.SqlServer:
                builder.AppendWindowsEndOfLine("SET TRANSACTION ISOLATION LEVEL READ COMMITTED;");
                builder.AppendWindowsEndOfLine("BEGIN TRANSACTION;");

                builder.Append($"UPDATE {_tableName} SET ");

                var parameterDbDataParameters = new List<IDbDataParameter>();
                var count = BuildParameterString(values, builder, parameterDbDataParameters);

                // The entity's own parameters take an e prefix and feed the INSERT below, so they
                // cannot clash with the @constraint names of the UPDATE.
                parameterDbDataParameters.AddRange(GetParameterCollection(obj, "e"));

                builder.AppendFormat(" WHERE {0} = @constraint{1};", _normalizedPrimaryKeyName, count);
                parameterDbDataParameters.Add(GetParameter(_normalizedPrimaryKeyName, $"constraint{count}", obj));

                // When the UPDATE matched no row, the INSERT creates it from obj's e-prefixed
                // values and not from values; the whole batch runs in one transaction.
                builder.AppendWindowsEndOfLine("IF @@ROWCOUNT = 0");
                builder.AppendWindowsEndOfLine("BEGIN");
                builder.Append($"   INSERT INTO {_tableName}");
                builder.Append('(');
                builder.Append(GetColumns(""));
                builder.Append(')');
                builder.Append("VALUES");
                builder.Append('(');
                builder.Append(GetColumns("@e"));
                builder.AppendWindowsEndOfLine(");");
                builder.AppendWindowsEndOfLine("END");
                builder.AppendWindowsEndOfLine("COMMIT TRANSACTION;");

                ExecuteCommand(builder.ToString(), parameterDbDataParameters);

                break;
            case CmtDbType.PostgreSql:
                // The SET list alone, with no UPDATE prefix, becomes the ON CONFLICT update, while
                // obj's e-prefixed parameters feed the insert. An empty values dictionary makes
                // the conflict do nothing.
                var setParameters = new List<IDbDataParameter>();
                BuildParameterString(values, builder, setParameters);
                setParameters.AddRange(GetParameterCollection(obj, "e"));
                ExecuteCommand(PostgreSqlUpsert(GetColumns(""), GetColumns("@e"), builder.Length > 0 ? builder.ToString() : null), setParameters);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private int BuildParameterString(Dictionary<string, object> values, StringBuilder builder,
        List<IDbDataParameter> parameters, bool isOnFirst = false)
    {
        var valueCount = 0;
        if (values != null)
        {
            foreach (var value in values)
            {
                if (isOnFirst)
                    builder.Append(',');
                else if (valueCount > 0)
                    builder.Append(',');

                builder.AppendFormat(" {0}=@constraint{1} ", value.Key, valueCount);
                parameters.Add(GetParameterWithValue(value.Key, $"constraint{valueCount}", value.Value));
                valueCount++;
            }
        }

        return valueCount;
    }

    /// <summary>
    /// Use on fields that are just ints, nuthing else
    /// </summary>
    /// <param name="values"></param>
    /// <param name="obj"></param>
    public void Increment(object obj, Dictionary<string, long> values)
    {
        // Adds each amount to its column on the row with obj's key, creating the row when it is
        // absent; the amounts are written into the SQL as numbers, not as parameters.
        var builder = new StringBuilder();
        switch (_dbType)
        {
            case CmtDbType.Sqlite:
                if (!ExistsInternal(obj))
                {
                    // A missing row is saved from obj as it stands, and the increments are not
                    // applied to it.
                    Save(obj);
                }
                else
                {
                    builder.Append($"UPDATE {_tableName} SET ");

                    var parameters = new List<IDbDataParameter>();

                    // Example: values {Hits: 1, Bytes: 512} give Hits = Hits + 1, Bytes = Bytes +
                    // 512.
                    BuildIncrementString(values, builder);

                    builder.AppendFormat(" WHERE {0} = @constraint", _normalizedPrimaryKeyName);
                    parameters.Add(GetParameter(_normalizedPrimaryKeyName, $"constraint", obj));
                    ExecuteCommand(builder.ToString(), parameters);
                }

                break;
            case CmtDbType.SqlServer:
                builder.AppendWindowsEndOfLine("SET TRANSACTION ISOLATION LEVEL READ COMMITTED;");
                builder.AppendWindowsEndOfLine("BEGIN TRANSACTION;");

                // There is no trailing space here, because BuildIncrementString starts every pair
                // with one.
                builder.Append($"UPDATE {_tableName} SET");

                var parameterDbDataParameters = new List<IDbDataParameter>();
                BuildIncrementString(values, builder);

                parameterDbDataParameters.AddRange(GetParameterCollection(obj, "e"));

                builder.AppendFormat(" WHERE {0} = @constraint;", _normalizedPrimaryKeyName);
                parameterDbDataParameters.Add(GetParameter(_normalizedPrimaryKeyName, $"constraint", obj));

                builder.AppendWindowsEndOfLine();

                // As in SaveSingleObject, a row that did not exist is inserted from obj's
                // e-prefixed values, without the increments.
                builder.AppendWindowsEndOfLine("IF @@ROWCOUNT = 0");
                builder.AppendWindowsEndOfLine("BEGIN");
                builder.Append($"   INSERT INTO {_tableName}");
                builder.Append('(');
                builder.Append(GetColumns(""));
                builder.Append(')');
                builder.Append("VALUES");
                builder.Append('(');
                builder.Append(GetColumns("@e"));
                builder.AppendWindowsEndOfLine(");");
                builder.AppendWindowsEndOfLine("END");
                builder.AppendWindowsEndOfLine("COMMIT TRANSACTION;");

                ExecuteCommand(builder.ToString(), parameterDbDataParameters);

                break;
            case CmtDbType.PostgreSql:
                BuildIncrementString(values, builder);
                // Qualifying the right-hand column with the table name makes it read the stored
                // row inside ON CONFLICT DO UPDATE. Example on table Stats: Hits = Hits + 1
                // becomes Hits = Stats.Hits + 1.
                ExecuteCommand(PostgreSqlUpsert(GetColumns(""), GetColumns("@e"), builder.Length > 0 ? builder.ToString().Replace(" = ", $" = {_tableName}.") : null), GetParameterCollection(obj, "e"));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// PostgreSQL form of the insert-or-update above: inserts the row, and on a primary key
    /// conflict sets <paramref name="update"/> on the stored row (null: the stored row stays).
    /// </summary>
    private string PostgreSqlUpsert(string columns, string values, string update)
    {
        // The conflict target is always the key column. Example: columns Id,Name, values @Id,@Name
        // and update null give INSERT INTO T (Id,Name) VALUES (@Id,@Name) ON CONFLICT (Id) DO
        // NOTHING.
        return $"INSERT INTO {_tableName} ({columns}) VALUES ({values}) ON CONFLICT ({_normalizedPrimaryKeyName}) DO " + (update == null ? "NOTHING" : "UPDATE SET " + update);
    }

    /// <summary>
    /// Inserts a row of the given columns, replacing a stored row of the same key.
    /// </summary>
    private string ReplaceRowCommand(List<string> columnNames)
    {
        // PostgreSQL gets an upsert that overwrites only the given columns and keeps the rest of
        // the stored row. SQLite's INSERT OR REPLACE deletes the stored row and writes the new
        // one, so columns that are not listed take their defaults.
        return _dbType == CmtDbType.PostgreSql
            ? PostgreSqlUpsert(GetColumns(columnNames), GetColumns(columnNames, "@"), ExcludedSet(GetColumns(columnNames)))
            : string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", _tableName,
            GetColumns(columnNames), GetColumns(columnNames, "@"));
    }

    /// <summary>
    /// The SET list that takes every given column from the row proposed for insertion.
    /// </summary>
    private static string ExcludedSet(string columns)
    {
        // Example: Id,Name gives Id=EXCLUDED.Id,Name=EXCLUDED.Name, where EXCLUDED is PostgreSQL's
        // name for the row whose insert hit the conflict.
        return string.Join(",", columns.Split(',').Select(c => $"{c}=EXCLUDED.{c}"));
    }

    public void Increment(object obj, string name)
    {
        // Adds 1 to a single column.
        Increment(obj, new Dictionary<string, long> { { name, 1 } });
    }

    /// <summary>
    /// Each pair starts with a space and pairs are separated by commas; a null dictionary appends
    /// nothing.
    /// </summary>
    private void BuildIncrementString(Dictionary<string, long> values, StringBuilder builder)
    {
        var index = 0;
        if (values != null)
        {
            foreach (var value in values)
            {
                if (index > 0)
                    builder.Append(',');

                builder.AppendFormat(" {0} = {0} + {1}", value.Key, value.Value);
                index++;
            }
        }
    }

    private string BuildSetString()
    {
        var result = new StringBuilder();
        var prefix = "";

        var columns = GetColumns("").Split(',');
        var parameters = GetColumns("@").Split(',');

        for (var i = 0; i < columns.Length; i++)
        {
            result.Append(prefix);
            result.Append($"{columns[i]}={parameters[i]}");

            prefix = ", ";
        }

        return result.ToString();
    }

    private bool ExistsInternal(object i)
    {
        // The key parameter is named after the key column, as in WHERE Id=@Id; only whether a row
        // comes back matters, not its value.
        var commandText = string.Format("SELECT 1 from {0} WHERE {1}=@{1}", _tableName, _normalizedPrimaryKeyName);

        // Uses its own connection, independent of any connection a caller passed to Save.
        using (var connection = GetConnection())
        {
            using (var command = _typeHelper.GetCommand(connection, commandText))
            {
                try
                {
                    command.Parameters.Add(GetParameter(_normalizedPrimaryKeyName, _normalizedPrimaryKeyName, i));
                    //SELECT 1 returns true if row exists, if not false.
                    return ExecuteReader(command);
                }
                finally
                {
                    command.Parameters.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the command yields at least one row; on a retry the same command runs
    /// again with the parameters the caller attached.
    /// </summary>
    private bool ExecuteReader(IDbCommand command)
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
            catch (System.Data.SQLite.SQLiteException ex)
            {
                if (ex.ErrorCode == 1)
                {
                    EnsureTable();
                    if (ex.Message.Contains("no such table:"))
                        throw new ImmediateRetryIgnoreErrorException(
                            "EnsureTable() called, Retry after table is created.", ex);
                }

                throw;
            }
        }, "Database execute reader");
    }

    public V ExecuteSingleCustomQuery<V>(string query, Dictionary<string, object> parameters)
    {
        // Refused on every database type except SQL Server.
        if (_dbType != CmtDbType.SqlServer)
            throw new InvalidOperationException("ExecuteCustomQuery supported only for SqlServer");

        return RetryExecuter.Execute(() => ExecuteSingleCustomQueryInternal<V>(query, parameters),
            "Execute single custom query");
    }

    private V ExecuteSingleCustomQueryInternal<V>(string query, Dictionary<string, object> parameters)
    {
        using (var command = _typeHelper.GetCommand())
        {
            try
            {
                // The assignment yields the new connection, so the using disposes exactly the
                // connection the command runs on.
                using (var connection = command.Connection = GetConnection())
                {
                    command.CommandText = query;

                    if (parameters != null)
                    {
                        foreach (var pair in parameters)
                            command.Parameters.Add(_typeHelper.GetParameter(pair.Key, pair.Value));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        V result = default(V);
                        if (reader.Read())
                        {
                            // A direct cast from object is an unboxing, so V must match the
                            // column's runtime type exactly. An int column read as long throws
                            // InvalidCastException, and so does a stored NULL, which arrives as
                            // DBNull. When there is no row, default(V) is returned.
                            result = (V) reader[0];
                        }

                        reader.Close();
                        return result;
                    }
                }
            }
            finally
            {
                command.Parameters.Clear();
            }
        }
    }

    /// <summary>
    /// Runs any query on any database type and maps every result row onto a new T through
    /// SetRowValues; a null parameter value is sent as DBNull.Value. The whole attempt, connection
    /// included, repeats on a retry.
    /// </summary>
    public List<T> GetObjectsByCustomQuery<T>(string query, Dictionary<string, object> parameters) where T : new()
    {
        return RetryExecuter.Execute(() =>
        {
            var result = new List<T>();
            using (var connection = GetConnection())
            using (var command = _typeHelper.GetCommand())
            {
                command.Connection = connection;
                command.CommandText = query;
                if (parameters != null)
                {
                    foreach (var pair in parameters)
                        command.Parameters.Add(_typeHelper.GetParameter(pair.Key, pair.Value ?? DBNull.Value));
                }

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var obj = new T();
                        SetRowValues(obj, reader);
                        result.Add(obj);
                    }
                }
            }

            return result;
        }, "Execute custom object query");
    }

    /// <summary>
    /// Returns only the first row, as a map from column name to value, or an empty dictionary when
    /// there are no rows.
    /// </summary>
    public Dictionary<string, object> ExecuteCustomQuery(string query, Dictionary<string, object> parameters = null)
    {
        return RetryExecuter.Execute(() => ExecuteCustomQueryInternal(query, parameters), "Execute custom query");
    }

    private Dictionary<string, object> ExecuteCustomQueryInternal(string query, Dictionary<string, object> parameters)
    {
        using (var command = _typeHelper.GetCommand())
        {
            try
            {
                using (var connection = command.Connection = GetConnection())
                {
                    command.CommandText = query;

                    if (parameters != null)
                    {
                        foreach (var pair in parameters)
                            command.Parameters.Add(_typeHelper.GetParameter(pair.Key, pair.Value));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        var result = new Dictionary<string, object>();
                        if (reader.Read())
                        {
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                // When two result columns share a name, the later one overwrites
                                // the earlier.
                                result[reader.GetName(i)] = reader.GetValue(i);
                            }
                        }

                        reader.Close();
                        return result;
                    }
                }
            }
            finally
            {
                command.Parameters.Clear();
            }
        }
    }

    /// <summary>
    /// Returns true when the user tables of the database hold at least one row in total.
    /// </summary>
    public bool DoExistingTablesHaveData()
    {
        string commandText = null;
        switch (_dbType)
        {
            case CmtDbType.Sqlite:
            {
                // With zero tables there is no data and no query runs. Otherwise every table's
                // COUNT(*) is combined with UNION ALL and summed. Example for tables A and B:
                // SELECT SUM(RowCnt) AS TotalRows FROM ( SELECT COUNT(*) AS RowCnt FROM A UNION
                // ALL SELECT COUNT(*) AS RowCnt FROM B ).
                var tableNames = RetryExecuter.Execute(GetTableNames, "Get Table Names");
                if (tableNames.Count == 0)
                    return false;
                var sqlBuilder = new StringBuilder("SELECT SUM(RowCnt) AS TotalRows FROM ( ");
                for (var i = 0; i < tableNames.Count; i++)
                {
                    sqlBuilder.AppendFormat("SELECT COUNT(*) AS RowCnt FROM {0} ", tableNames[i]);
                    if (i < tableNames.Count - 1)
                        sqlBuilder.Append(" UNION ALL ");
                }

                sqlBuilder.Append(" )");
                commandText = sqlBuilder.ToString();
            }
                break;
            case CmtDbType.SqlServer:
                // SQL Server reads row counts from sys.partitions instead of scanning tables.
                // index_id 0 or 1 is the heap or the clustered index, so each row is counted once,
                // and is_ms_shipped = 0 leaves out system tables.
                commandText =
                    "SELECT SUM(x.RowCnt) AS TotalRows\r\n" +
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

        // Retries the count as a whole and compares the summed total with zero.
        return RetryExecuter.Execute(() => ExecuteCustomQuery<long>(commandText, null), "All Tables Row Count") > 0;
    }

    private (string, List<IDbDataParameter>) BuildFilterField(IEnumerable<DbConstraint> constraints, bool isOnFirst)
    {
        var command = new StringBuilder();
        var parameters = new List<IDbDataParameter>();

        if (constraints != null)
        {
            // isOnFirst chooses whether the tail opens the WHERE clause or extends one already
            // written.
            var separator = isOnFirst ? " WHERE " : " AND ";

            var j = 1;
            foreach (var constraint in constraints)
            {
                command.Append(separator);
                command.Append($"{constraint.Name}{constraint.Operator}@value{j}");

                separator = " AND ";
                parameters.Add(_typeHelper.GetParameter($"@value{j}", constraint.Value));
                j++;
            }
        }

        return (command.ToString(), parameters);
    }

    private (string, List<IDbDataParameter>) BuildFilterField(Dictionary<string, object> constraints, bool isOnFirst)
    {
        var command = new StringBuilder();
        var parameters = new List<IDbDataParameter>();

        if (constraints != null)
        {
            var separator = isOnFirst ? " WHERE " : " AND ";

            var j = 1;
            foreach (var constraint in constraints.Keys)
            {
                command.Append(separator);
                command.AppendFormat("{0}=@value{1}", constraint, j);

                separator = " AND ";
                parameters.Add(_typeHelper.GetParameter($"@value{j}", constraints[constraint]));
                j++;
            }
        }

        return (command.ToString(), parameters);
    }
}
