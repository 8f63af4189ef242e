/*
 * Maps one CLR type to a database table on SQLite, SQL Server or PostgreSQL, and supplies the
 * shared steps that query code builds on. The constructor reflects the type's public properties
 * into a case-insensitive map of column metadata. It then rewrites the connection string, picks a
 * type helper, and creates the table and its indexes if they are absent. SetRowValues converts
 * each read column to its property's type, and GetParameterCollection turns each property into a
 * typed, lower-cased parameter. Commands go through the static retry executer and open a
 * connection per attempt unless one is passed in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Autofac;
using Newtonsoft.Json;
using NLog;
using Polly;
using Polly.Registry;
using Polly.Retry;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    #region --- DbBase ---

    public partial class DbBase {
        #region --- Private static variables ---

        protected static NLog.Logger _logger = LogManager.GetLogger("DbBase");
        /// <summary>
        /// Static, so one retry executer is shared by every DbBase instance; Exists, GetConnection
        /// and both ExecuteCommand overloads run through it.
        /// </summary>
        protected static IRetryExecuter RetryExecuter = RetryHelper.GetDefault();

        /// <summary>
        /// One encryption key per process, shared by all encrypted SQLite instances; it is filled
        /// once under passphraseLock and read by SetupSqliteConnection on every new connection.
        /// </summary>
        private static string passphrase;
        private static readonly object passphraseLock = new object();
        /// <summary>
        /// Static lock guarding the per-instance _columnsReadQuery cache, so building that string
        /// is serialised across all instances.
        /// </summary>
        private static readonly object columnsReadQueryLock = new object();

        #endregion

        #region --- Public static fields ---

        public const int RETRY_COUNT = 20;
        public const int DB_MAX_SLEEP_TIME = 5000;
        /// <summary>
        /// Data source length at or above which a warning about long path notation is logged; see
        /// AddOptionsToConnectionString.
        /// </summary>
        public const int SQLITE_MAX_PATH_DATABASE = 252;

        #endregion

        #region --- Constants ---

        /// <summary>
        /// Message carried by the exception thrown when a SQLite command failed because its table
        /// was missing and EnsureTable has just run.
        /// </summary>
        protected const string ENSURE_TABLE_EXCEPTION_MESSAGE = "EnsureTable() called, Retry after table is created.";
        /// <summary>
        /// Substring of the SQLite error message that identifies a missing table; matched in
        /// ExecuteCommand.
        /// </summary>
        protected const string NO_SUCH_TABLE_ERROR = "no such table:";

        #endregion

        #region --- Protected/Private fields ---

        protected string _connectionString;
        protected Type _type;
        protected string _tableName;
        /// <summary>
        /// Lower-cased (invariant) primary key property name, set by SetCmtDbType when a property
        /// is marked as primary key; the last such property wins.
        /// </summary>
        protected string _normalizedPrimaryKeyName;
        protected string _primaryKeyName;
        protected CmtDbType _dbType = CmtDbType.Unknown;
        protected IDbTypeHelper _typeHelper;
        
        /// <summary>
        /// Keyed by property name with a case-insensitive comparer, so a column "userid" read back
        /// from the database finds the property "UserId"; two properties differing only in case
        /// make CollectProperties throw on Add.
        /// </summary>
        protected Dictionary<string, CmtPropertyInfo> _propertyInfoMap = new Dictionary<string, CmtPropertyInfo>(StringComparer.OrdinalIgnoreCase);

        private bool _ignoreCase;
        private bool _encryptSqliteDatabase;
        /// <summary>
        /// Lazily built comma-separated column list; null until GetOrBuildReadColumnsQuery first
        /// runs.
        /// </summary>
        private string _columnsReadQuery;
        private readonly ConnectionStringHelper _connectionStringHelper;

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// The order of steps matters: the connection string helper must exist before
        /// AddOptionsToConnectionString edits it, _ignoreCase must be set before CollectProperties
        /// reads it, the property map must be filled before SetTableName and the PostgreSQL helper
        /// use it, and EnsureTable runs last because it needs the table name, columns, connection
        /// string and helper.
        /// </summary>
        public DbBase(CmtDbType dbType, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false)
        {
            ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));

            _type = type;
            _dbType = dbType;
            _tableName = _type.Name;
            _ignoreCase = ignoreCase;

            _connectionStringHelper = ConnectionStringHelper.Get(connectionString);
            _connectionString = AddOptionsToConnectionString(connectionString, databaseName);

            _typeHelper = DbTypeHelperFactory.Get(_dbType);

            // With inheritedMembers false, DeclaredOnly limits the columns to properties declared
            // on the type itself, leaving out those of its base classes.
            CollectProperties(_type, inheritedMembers ? BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty : BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.DeclaredOnly);

            _tableName = SetTableName();
            if (_dbType == CmtDbType.PostgreSql)
            {
                // The table's statements name it and its columns in their declared case.
                _typeHelper = new PostgreSqlTypeHelper(new[] { _tableName }.Concat(_propertyInfoMap.Keys));
            }

            EnsureTable();
        }

        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Returns the name of the mapped type when the type carries a MappedTypeAttribute naming
        /// both a mapped type and an interface, so two types can share one table. Example: Foo with
        /// [MappedType(Bar, IThing)] gives table "Bar" only if both Foo and Bar implement IThing,
        /// otherwise it throws DatabaseException. Without the attribute, or if either value is
        /// null, the type's own name is used.
        /// </summary>
        private string SetTableName()
        {
            var attr = _type.GetCustomAttribute<MappedTypeAttribute>();

            if (attr != null
                && attr.MappedType != null
                && attr.InterfaceType != null)
            {
                if (attr.InterfaceType.IsAssignableFrom(_type) &&
                    attr.InterfaceType.IsAssignableFrom(attr.MappedType))
                {
                    return attr.MappedType.Name;
                }

                throw new DatabaseException(string.Format("Type: {0} cannot be mapped to table for type: {1}. They must implement the same interface: {2}", _type.Name, attr.MappedType, attr.InterfaceType));
            }

            return _type.Name;
        }

        /// <summary>
        /// Deletes the SQLite file and its "-journal" file; does nothing for other database types
        /// or when the connection string has no Data Source. Pools are cleared first so pooled
        /// connections no longer hold the file open, and each step runs under its own retry
        /// executer (5 retries, 10 ms base delay, 10000 ms maximum).
        /// </summary>
        public void DeleteBackingFile()
        {
            if (_dbType == CmtDbType.Sqlite)
            {
                if (_connectionStringHelper.TryGetValue("Data Source", out var filename))
                {
                    // The stored Data Source may already carry the long-path prefix added in
                    // AddOptionsToConnectionString, so it is stripped before the path is used as a
                    // file name.
                    filename = GetSqliteDataSourceFileLocation(filename);
                    
                    const int maxRetries = 5;
                    const int baseDelay = 10;
                    const int maxDelayMs = 10000;
                    
                    var retryHelper = new RetryExecuterBase(new RetryExecuterManualConfiguration(maxRetries, baseDelay, maxDelayMs));
                    
                    // Force close all connections
                    retryHelper.Execute(() => 
                    {
                        SQLiteConnection.ClearAllPools();
                    }, "SQLite Clear All Pools");
                    
                    // Try to delete the main database file
                    retryHelper.Execute(() => 
                    {
                        SafeFileUtils.RemoveFileSafe(filename);
                    }, "Delete SQLite file: " + filename);
                    
                    // Delete journal file if exists
                    retryHelper.Execute(() => 
                    {
                        SafeFileUtils.RemoveFileSafe(filename + "-journal");
                    }, "Delete SQLite journal file: " + filename + "-journal");
                }
            }
        }
        
        /// <summary>
        /// Reverses the prefix added for long paths: a name starting with the six-character prefix
        /// loses those six characters, and any other name, null or empty, is returned unchanged.
        /// </summary>
        public static string GetSqliteDataSourceFileLocation(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                fileName = fileName.StartsWith(@"\\\\?\") ? fileName.Substring(6) : fileName;
            }
            return fileName;
        }

        /// <summary>
        /// Gets CmtDbType.
        /// </summary>
        /// <returns>CmtDbType instance.</returns>
        public CmtDbType GetCmtDbType()
        {
            return _dbType;
        }

        /// <summary>
        /// Sqlite connection string.
        /// accounting for database files >2gb
        /// http://www.sqlite.org/limits.html
        /// </summary>
        private string AddOptionsToConnectionString(string connectionString, string databaseName)
        {
            // The database name is stored lower-cased with the invariant culture, e.g. "Inventory"
            // becomes "inventory".
            if (!string.IsNullOrEmpty(databaseName))
            {
                _connectionStringHelper.AddOrUpdate("database", databaseName.ToLower(CultureInfo.InvariantCulture));
            }
            // Encryption is switched on whenever an "encrypt" entry is present and its text parses
            // as a boolean; the entry itself is removed from the final connection string and
            // SetDefaults=false is added in its place.
            if (_connectionStringHelper.TryGetValue("encrypt", out var encryptValue) &&
                bool.TryParse(encryptValue, out var encrypt))
            {
                _encryptSqliteDatabase = true;
                _connectionStringHelper.Remove("encrypt");
                _connectionStringHelper.AddOrUpdate("SetDefaults", "false");
                
                // The key is fetched or created once per process; later instances reuse the cached
                // static value.
                lock (passphraseLock)
                {
                    passphrase ??= EncryptionHelper.GetOrCreateSqliteEncryptionKey();
                }
            }

            // try to add sqlite tweaks
            if (_dbType == CmtDbType.Sqlite && _connectionStringHelper.TryGetValue("data source", out var dataSource))
            {
                // Only a warning: the connection string is built either way, and opening the file
                // is left to the operating system.
                if (dataSource.Length >= SQLITE_MAX_PATH_DATABASE)
                {
                    _logger.Warn("Database filename is greater than {SqliteMaxPathDatabase} characters, attempting to use long path notation. If the database fails to open, check your Operating System is configured to use long paths or shorten the name of the user ID used to create the database filename", SQLITE_MAX_PATH_DATABASE);
                    _logger.Warn("The database filename is: {FileName}", dataSource);
                }

                // for database files > 2gb see http://www.sqlite.org/limits.html
                // The long-path prefix is Windows notation; elsewhere it would become part of the
                // file name.
                if (Path.DirectorySeparatorChar == '\\')
                {
                    _connectionStringHelper.AddOrUpdate("data source", @"\\\\?\" + dataSource);
                }
            }

            // The returned string includes every change above; the helper itself also keeps them,
            // which DeleteBackingFile relies on when it reads Data Source back.
            return _connectionStringHelper.GetConnectionString();
        }

        /// <summary>
        /// Adds one map entry per public instance property matching flags that has no
        /// NotPersistableAttribute (inherited attributes included). Since Add is used, calling this
        /// again with an overlapping type throws on the repeated names.
        /// </summary>
        public void CollectProperties(Type type, BindingFlags flags)
        {
            var propInfos = type.GetProperties(flags).Where(i => i.GetCustomAttributes(typeof(NotPersistableAttribute), true).Length == 0);
                        
            foreach (var prop in propInfos)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                _propertyInfoMap.Add(prop.Name, SetCmtDbType(prop));
            }
        }

        /// <summary>
        /// Builds the column metadata for one property from its attributes and resolved database
        /// types, and records the property as primary key when it is marked so. IgnoreCase is true
        /// if either the property attribute or the constructor's ignoreCase flag asks for it.
        /// </summary>
        private CmtPropertyInfo SetCmtDbType(PropertyInfo prop)
        {
            DbPropertyHelper.GetPropertyInfoAttributes(prop, out var dbAllowsNull, out var isPk, out var ignoreDuplicates,
                                      out var ignoreCaseAttr, out var isSk, out var isLongString, out var hasIndex,
                                      out var hasMultiColumnIndex, out var serializeAs);
            DbPropertyHelper.DeterminePropertyType(_dbType, prop, serializeAs, out var isDbString, out var isList, out var resolvedType,
                                  out var sqliteType, out var sqlType, out var isObject);

            if (isPk)
            {
                _normalizedPrimaryKeyName = prop.Name.ToLower(CultureInfo.InvariantCulture);
                _primaryKeyName = prop.Name;
            }
            return new CmtPropertyInfo { PropertyInfo = prop, AllowNull = dbAllowsNull, IgnoreDuplicates = ignoreDuplicates, IgnoreCase = ignoreCaseAttr || _ignoreCase, IsPrimaryKey = isPk, IsSecondaryKey = isSk, IsLongString = isLongString, HasIndex = hasIndex, HasMultiColumnIndex = hasMultiColumnIndex, IsByteList = isList, IsDbString = isDbString, IsObject = isObject, ResolvedType = resolvedType, SqliteType = sqliteType, SqlType = sqlType, SerializeAsType = serializeAs };
        }

        private void SetupSqliteConnection(IDbConnection connection)
        {
            // sqlite only
            // set encryption key, using one will result in slight performance degradation
            // https://www.zetetic.net/blog/2013/12/12/sqlcipher-3-1-release/
            if (_encryptSqliteDatabase)
            {
                ExecuteCommand($"PRAGMA key='{passphrase}';", null, connection);
                ExecuteCommand("PRAGMA synchronous=Off;", null, connection);
                ExecuteCommand("PRAGMA journal_mode=Persist;", null, connection);
            }
        }

        /// <summary>
        /// Gets IDbConnection.
        /// </summary>
        /// <returns>The IDB connection instance.</returns>
        public IDbConnection GetConnection()
        {
            // Public entry point that retries opening; the caller owns and must dispose the
            // returned open connection.
            return RetryExecuter.Execute(() => GetConnectionInternal(), "Database get connection");
        }

        /// <summary>
        /// Creates and opens a connection without retrying, configuring SQLite encryption if
        /// needed. On any failure the half-built connection is closed and disposed, with errors
        /// from those calls ignored, and the original exception is rethrown.
        /// </summary>
        protected IDbConnection GetConnectionInternal()
        {
            IDbConnection cnn = null;
            try
            {
                cnn = _typeHelper.GetConnection(_connectionString);
                cnn.Open();
                if (_dbType == CmtDbType.Sqlite) SetupSqliteConnection(cnn);
                return cnn;
            }
            catch (Exception e)
            {
                if (cnn != null)
                {
                    try
                    {
                        cnn.Close();
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        cnn.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }

                // A missing native library surfaces wrapped in another exception; the inner
                // DllNotFoundException is rethrown instead so callers see the real cause.
                if (e.InnerException != null && e.InnerException is DllNotFoundException)
                {
                    e.InnerException.Rethrow();
                }
                
                throw;
            }
        }
        #endregion

        #region --- Protected Methods ---

        /// <summary>
        /// Set row values.
        /// </summary>
        /// <param name="setObj">Set item instance.</param>
        /// <param name="reader">Data reader instance.</param>
        protected void SetRowValues(Object setObj, IDataReader reader)
        {
            Object databaseValue;

            // Look at all the columns returned
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // Get the name we want to use to map this to the object
                var columnName = reader.GetName(i);
                if (!_propertyInfoMap.ContainsKey(columnName))
                {
                    _logger.Debug("Unable to map found column '{Name}' of table '{TableName}' to property of type '{TypeName}'. Skipping.", columnName, _tableName, _type.Name);
                    continue;
                }

                var pi = _propertyInfoMap[columnName];
                // A DBNull becomes null and is handled before the conversions below, which all
                // expect a value.
                databaseValue = reader.IsDBNull(i) ? null : reader[i];
                if (databaseValue == null)
                {
                    // A NULL column leaves a value-type property at its default and sets any
                    // other property (string, Guid?, enum?, object) to null.
                    var propertyType = pi.PropertyInfo.PropertyType;
                    // Example: an int property stays unchanged on NULL, while int?, string and
                    // object properties are set to null.
                    if (!propertyType.IsValueType || Nullable.GetUnderlyingType(propertyType) != null)
                    {
                        SetReflectedPropertyValue(columnName, null, setObj);
                    }
                    continue;
                }
                try
                {
                    // Dispatch uses the underlying type's simple name, so int and int? both take
                    // the "Int32" branch.
                    switch ((Nullable.GetUnderlyingType(pi.PropertyInfo.PropertyType) ?? pi.PropertyInfo.PropertyType).Name)
                    {
                        case "String":
                        {
                            databaseValue = databaseValue.ToString();
                            break;
                        }
                        case "Int32":
                        {
                            databaseValue = Convert.ToInt32(databaseValue);
                            break;
                        }
                        case "Guid":
                        {
                            // Trimming allows fixed-width text columns, which may pad a GUID with
                            // spaces, to parse.
                            databaseValue = new Guid(databaseValue.ToString().Trim());
                            break;
                        }
                        case "Int64":
                        {
                            databaseValue = Convert.ToInt64(databaseValue);
                            break;
                        }
                        case "Single":
                        {
                            databaseValue = Convert.ToSingle(databaseValue);
                            break;
                        }
                        case "Double":
                        {
                            databaseValue = Convert.ToDouble(databaseValue);
                            break;
                        }
                        case "Boolean":
                        {
                            databaseValue = Convert.ToBoolean(databaseValue);
                            break;
                        }
                        case "List`1":
                        {
                            // List<bool> and List<byte[]> are read from the binary byte form; any
                            // other list element type goes through DeserializeObject, i.e. binary
                            // or JSON depending on SerializeAsType.
                            switch (pi.PropertyInfo.PropertyType.GetGenericArguments()[0].Name)
                            {
                                case "Boolean":
                                case "Byte[]":
                                {
                                    databaseValue = ConfigurationHelper.DeserializeFromBytes((byte[])databaseValue);
                                    break;
                                }
                                default:
                                {
                                    databaseValue = DeserializeObject(pi, databaseValue);
                                    break;
                                }
                            }

                            break;
                        }
                        case "DateTime":
                        // DateTime and byte[] values are assigned as the provider returned them,
                        // with no conversion.
                        case "Byte[]":
                        {
                            break;
                        }
                        case "Dictionary`2":
                        default:
                        {
                            // Enums are parsed from their stored text, e.g. "Active" becomes the
                            // matching enum member; dictionaries and other types are deserialised
                            // from binary or JSON.
                            var valueType = Nullable.GetUnderlyingType(pi.PropertyInfo.PropertyType) ?? pi.PropertyInfo.PropertyType;
                            if (valueType.IsEnum)
                                databaseValue = Enum.Parse(valueType, databaseValue.ToString());
                            else
                                databaseValue = DeserializeObject(pi, databaseValue);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "Failed to deserialise '{TableName}.{Name}' to property of '{TypeName}'.", _tableName, columnName, _type.Name);
                    throw;
                }

                SetReflectedPropertyValue(columnName, databaseValue, setObj);
            }
        }

        /// <summary>
        /// Binary values must arrive as byte[]; otherwise the value's text is read as JSON into the
        /// property's declared type, including nullable and generic types.
        /// </summary>
        private static object DeserializeObject(CmtPropertyInfo pi, object value)
        {
            if (pi.SerializeAsType == SerializeAsType.Binary)
                return ConfigurationHelper.DeserializeFromBytes((byte[])value);

            return JsonConvert.DeserializeObject(value.ToString(), pi.PropertyInfo.PropertyType);
        }

        private static object SerializeObject(CmtPropertyInfo pi, object value)
        {
            if (pi.SerializeAsType == SerializeAsType.Binary)
                return ConfigurationHelper.SerializeAsBytes(value);

            return JsonConvert.SerializeObject(value);
        }

        protected List<IDbDataParameter> GetParameterCollection(object obj, string prefix = "")
        {
            var parameters = new List<IDbDataParameter>();

            foreach (var key in _propertyInfoMap.Keys.ToList())
            {
                var p = GetParameter(key, prefix + key, obj);
                if (p == null)
                {
                    _logger.Warn("Got NULL parameter for name: {0}", key);
                    continue;
                }
                parameters.Add(p);
            }

            return parameters;
        }

        /// <summary>
        /// Builds a typed parameter for a known property, returning null for unknown names. Strings
        /// are truncated by GetStringValue and, when removeNulls is true, have every NUL character
        /// removed; byte lists and objects are serialised; other values pass through, converted for
        /// PostgreSQL.
        /// </summary>
        protected IDbDataParameter GetParameterWithValue(string propertyName, string paramName, object value, bool removeNulls = true)
        {
            if (!_propertyInfoMap.ContainsKey(propertyName)) return null;

            var pi = _propertyInfoMap[propertyName];
            paramName = paramName.ToLowerInvariant();
            var parameter = GetBasicParameter(paramName, pi);

            if (pi.IsDbString)
            {
                var sValue = GetStringValue(value, pi.IsLongString);
                if (removeNulls)
                    sValue = sValue.Replace(Convert.ToChar(0).ToString(CultureInfo.InvariantCulture), string.Empty);
                parameter.Value = sValue;
            }
            else if (pi.IsByteList) parameter.Value = ConfigurationHelper.SerializeAsBytes(value);
            else if (pi.IsObject) parameter.Value = SerializeObject(pi, value);
            else parameter.Value = _dbType == CmtDbType.PostgreSql ? ToPostgreSqlValue(value, pi.SqliteType) : value;

            return parameter;
        }

        /// <summary>
        /// Npgsql writes a value only as the CLR type of its column: a number or flag given as text
        /// or as another width ("True", a uint) is converted to it.
        /// </summary>
        private static object ToPostgreSqlValue(object value, DbType dbType)
        {
            if (value == null || value is DBNull || !(value is IConvertible)) return value;
            switch (dbType)
            {
                case DbType.Int32: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case DbType.Int64: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case DbType.Boolean: return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case DbType.Single: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case DbType.Double: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case DbType.Decimal: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        /// <summary>
        /// Reads the property from obj by reflection. A null object-typed property is first offered
        /// to GetParameterWithValue, so it is stored in its serialised form; any other null becomes
        /// a parameter whose value is DBNull.
        /// </summary>
        protected IDbDataParameter GetParameter(string propertyName, string paramName, object obj)
        {
            var value = GetReflectedPropertyValue(propertyName, obj);
            if (value is null)
            {
                // see if the param is expecting a type that would bring with it a default value
                var cmtPropInfo = _propertyInfoMap[propertyName];
                if (cmtPropInfo != null && cmtPropInfo.IsObject)
                {
                    var dbParam = GetParameterWithValue(propertyName, paramName, null);
                    if (dbParam != null) return dbParam;
                }

                if (cmtPropInfo == null)
                {
                    return null;
                }

                // The insert and update SQL names every column, so a null value is still passed,
                // as a database NULL.
                var nullParameter = GetBasicParameter(paramName.ToLowerInvariant(), cmtPropInfo);
                nullParameter.Value = DBNull.Value;
                return nullParameter;
            }

            return GetParameterWithValue(propertyName, paramName, value);
        }

        /// <summary>
        /// Caps text at half of the column budget: 1024 characters normally, 500000000 when
        /// longString is set. Example: a 1500-character value is cut to its first 1024 characters.
        /// </summary>
        private static string GetStringValue(object value, bool longString)
        {
            var sValue = value.ToString();
            var maxDbLength = longString ? 1000000000 : 2048;

            return sValue.Length <= maxDbLength / 2 ? sValue : sValue.Substring(0, maxDbLength / 2);
        }

        /// <summary>
        /// SQLite and PostgreSQL use the generic DbType, while SQL Server sets SqlDbType, which
        /// needs the helper to return a SqlParameter for that type.
        /// </summary>
        protected IDbDataParameter GetBasicParameter(string paramName, CmtPropertyInfo pi)
        {
            var p = _typeHelper.GetParameter(paramName, ParameterDirection.Input);
            // SQLite, SQL Server and PostgreSQL are supported. Any other database type throws.
            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                        p.DbType = pi.SqliteType;
                        break;
                case CmtDbType.SqlServer:
                        ((SqlParameter)p).SqlDbType = pi.SqlType;
                        break;
                case CmtDbType.PostgreSql:
                        // A DateTime keeps the type Npgsql takes from its Kind (timestamp or timestamptz).
                        if (pi.SqliteType != DbType.DateTime) p.DbType = pi.SqliteType;
                        break;
                default:
                        throw new ArgumentOutOfRangeException();
            }

            return p;
        }

        /// <summary>
        /// Runs a non-query on the caller's connection and transaction under retry. Parameters are
        /// cleared in finally because an ADO.NET parameter can belong to only one command's
        /// collection at a time; without clearing, a retry or a later command reusing the same list
        /// would fail.
        /// </summary>
        protected int ExecuteCommand(IDbConnection sqlConnection, IDbTransaction transaction, string command, List<IDbDataParameter> pc)
        {
            return RetryExecuter.Execute(() =>
            {
                using var cmd = _typeHelper.GetCommand(sqlConnection, command, transaction);
                try
                {
                    if (pc != null)
                        foreach (var p in pc.Where(p => p != null))
                            cmd.Parameters.Add(p);

                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }, "Database command execution", null, _dbType == CmtDbType.Sqlite);
        }

        /// <summary>
        /// Removes all rows if the table exists. SQLite has no TRUNCATE TABLE, so it uses DELETE
        /// FROM.
        /// </summary>
        public void Clear()
        {
            if (!Exists()) return;

            if (_dbType == CmtDbType.Sqlite)
                ExecuteCommand($"DELETE FROM {_tableName}", new(), null);
            else
                ExecuteCommand($"TRUNCATE TABLE {_tableName}", new(), null);
        }

        /// <summary>
        /// Runs a non-query under retry, on the given connection or on a new one opened and
        /// disposed in each attempt. Failures are wrapped in a StackTraceException whose message
        /// includes the SQL text.
        /// </summary>
        protected int ExecuteCommand(string command, List<IDbDataParameter> pc, IDbConnection connection = null)
        {
            return RetryExecuter.Execute(() =>
            {
                try
                {
                    if (connection != null)
                        return DoExecuteCommand(command, pc, connection);

                    using (var sqlConnection = GetConnectionInternal())
                        return DoExecuteCommand(command, pc, sqlConnection);
                }
                catch (SQLiteException sx)
                {
                    // Error code 1 is SQLite's generic error, which includes a missing table: the
                    // table is created, and for a "no such table:" message an
                    // ImmediateRetryIgnoreErrorException is thrown instead of the wrapped error.
                    if (sx.ErrorCode == 1)
                    {
                        // Types missing from the database the first time they are accessed
                        EnsureTable();
                        if (sx.Message.Contains(NO_SUCH_TABLE_ERROR))
                            throw new ImmediateRetryIgnoreErrorException(ENSURE_TABLE_EXCEPTION_MESSAGE, sx);
                    }

                    throw new StackTraceException($"{sx.Message} Command: {command}", sx, $"{sx.StackTrace}{new StackTrace()}");
                }
                catch (Exception ex)
                {
                    throw new StackTraceException($"{ex.Message} Command: {command}", ex, $"{ex.StackTrace}{new StackTrace()}");
                }
            }, "Database command execution", null, _dbType == CmtDbType.Sqlite);
        }

        /// <summary>
        /// Performs one execution with no retry; the exception is logged at trace level and
        /// rethrown, and parameters are cleared for the same reason as in the other overload.
        /// </summary>
        private int DoExecuteCommand(string command, List<IDbDataParameter> pc, IDbConnection connection)
        {
            using var cmd = _typeHelper.GetCommand(connection, command, null);
            try
            {
                if (pc != null)
                    foreach (var p in pc.Where(p => p != null)) cmd.Parameters.Add(p);

                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                _logger.Trace(ex);
                throw;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Gets columns names.
        /// </summary>
        /// <param name="names">Column names.</param>
        /// <param name="prefix">Prefix.</param>
        /// <returns>Comma separated column string.</returns>
        protected string GetColumns(List<string> names, string prefix = "")
        {
            return String.Join(",", names.Select(i => prefix + i.ToLower(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Same as the list overload but over every mapped property, in map order.
        /// </summary>
        protected string GetColumns(string prefix = "")
        {
            return String.Join(",", _propertyInfoMap.Keys.Select(i => prefix + i.ToLower(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Creates the table and its indexes if they are absent, under a lock named after the table
        /// so concurrent callers do not create it twice. SQLite and PostgreSQL check Exists first;
        /// SQL Server puts the check inside the statement itself. Any other database type builds no
        /// command and nothing runs.
        /// </summary>
        protected void EnsureTable()
        {
            MutexLocker.LockAndExecute(() =>
            {
                var commandBuilder = new StringBuilder();

                switch (_dbType)
                {
                    case CmtDbType.Sqlite:
                        if (!Exists()) commandBuilder.Append(CreateTableInternal());
                        break;
                    case CmtDbType.PostgreSql:
                        // Another process (the worker) may create the same table meanwhile.
                        if (!Exists()) commandBuilder.Append(CreateTableInternal().Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS ").Replace("CREATE INDEX ", "CREATE INDEX IF NOT EXISTS "));
                        break;
                    case CmtDbType.SqlServer:
                        commandBuilder.AppendLine("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES where table_name = '" + _tableName.ToLowerInvariant() + "')");
                        commandBuilder.AppendLine("BEGIN " + CreateTableInternal() + " END");
                        break;
                }

                if (commandBuilder.Length > 0) // sqlserver and resultant commands are sometimes empty
                    ExecuteCommand(commandBuilder.ToString(), new(), null);
            }, $"Global\\DatabaseTableCreation_{_tableName}");
        }

        /// <summary>
        /// Returns the mapped property names in their declared case, comma separated, e.g.
        /// "Id,Name"; built on first call and cached for this instance.
        /// </summary>
        protected string GetOrBuildReadColumnsQuery()
        {
            lock (columnsReadQueryLock)
            {
                if (_columnsReadQuery == null)
                {
                    var builder = new StringBuilder();
                    var seperator = "";
                    foreach (var cpi in _propertyInfoMap.Values)
                    {
                        builder.Append(seperator);
                        builder.Append(cpi.PropertyInfo.Name);
                        seperator = ",";
                    }

                    _columnsReadQuery = builder.ToString();
                }

                return _columnsReadQuery;
            }
        }

        /// <summary>
        /// Wraps every column definition in parentheses, e.g. "(def1,def2)", with each definition
        /// built by the property metadata for this database type.
        /// </summary>
        protected string BuildCreateColumnsQuery()
        {
            return "(" + string.Join(",", _propertyInfoMap.Values.Select(i => i.BuildDatabaseFieldDefinition(_dbType, _tableName))) + ")";
        }

        /// <summary>
        /// Returns the CREATE TABLE statement followed by any index statements, each ending in a
        /// semicolon, as one batch.
        /// </summary>
        private string CreateTableInternal()
        {
            var query = new StringBuilder();
            query.AppendLine("CREATE TABLE " + _tableName + " " + BuildCreateColumnsQuery() + ";");
            query.AppendLine(CreateSingleColumnIndexes());
            query.AppendLine(CreateMultiColumnIndexes());
            return query.ToString();
        }

        /// <summary>
        /// One index per property marked with an index, named Property_Table_Index, e.g. "CREATE
        /// INDEX Name_Users_Index ON Users (Name);".
        /// </summary>
        private string CreateSingleColumnIndexes()
        {
            var returnValue = new StringBuilder();
            var hasIndexProps = _propertyInfoMap.Values.Where(i => i.HasIndex);

            foreach (var prop in hasIndexProps)
            {
                returnValue.Append($"CREATE INDEX {prop.PropertyInfo.Name}_{_tableName}_Index ON {_tableName} ({prop.PropertyInfo.Name});");
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Groups properties by index name and orders their columns by Order. Example: in table T,
        /// B with order 1 and A with order 2 in index "ix" give "CREATE INDEX ix_T_Index ON T
        /// (B,A);".
        /// </summary>
        private string CreateMultiColumnIndexes()
        {
            var returnValue = new StringBuilder();
            var multiColumnIndexDictionary = new Dictionary<string, SortedList<int, string>>();

            var hasMultColIndexProps = _propertyInfoMap.Values.Where(i => i.HasMultiColumnIndex);
            foreach (var prop in hasMultColIndexProps)
            {
                CheckPropertyForMultiColumnIndex(prop, multiColumnIndexDictionary);
            }

            foreach (var kvp in multiColumnIndexDictionary)
            {
                if (kvp.Value != null && kvp.Value.Values.Count > 0)
                {
                    returnValue.Append($"CREATE INDEX {kvp.Key}_{_tableName}_Index ON {_tableName} ({string.Join(",", kvp.Value.Values)});");
                }
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Adds the property to each named multi-column index it declares, skipping attributes with
        /// blank names. Two properties with the same Order in one index make SortedList.Add throw.
        /// When indexNames is given, each index name found is also recorded there.
        /// </summary>
        protected void CheckPropertyForMultiColumnIndex(CmtPropertyInfo prop, Dictionary<string, SortedList<int, string>> multiColumnIndexes, HashSet<string> indexNames = null)
        {
            foreach (var attributeObject in prop.PropertyInfo.GetCustomAttributes(typeof(CreateMultiColumnIndexAttribute), true))
            {
                var attribute = attributeObject as CreateMultiColumnIndexAttribute;
                if (attribute == null || string.IsNullOrWhiteSpace(attribute.Name)) continue;

                if (multiColumnIndexes.ContainsKey(attribute.Name))
                    multiColumnIndexes[attribute.Name].Add(attribute.Order, prop.PropertyInfo.Name);
                else
                    multiColumnIndexes.Add(attribute.Name, new SortedList<int, string> { { attribute.Order, prop.PropertyInfo.Name } });

                if (indexNames != null)
                {
                    indexNames.Add(attribute.Name);
                }
            }
        }

        /// <summary>
        /// Checks for the table under retry on a fresh connection. SQLite filters its "Tables"
        /// schema by the lower-cased name; other types query INFORMATION_SCHEMA, which returns null
        /// from ExecuteScalar when no row matches. PostgreSQL keeps the declared case because its
        /// statements use the table name in that case.
        /// </summary>
        protected bool Exists()
        {
            return RetryExecuter.Execute(() =>
            {
                using (var cnn = GetConnectionInternal())
                {
                    switch (cnn)
                    {
                        case SQLiteConnection sqlite:
                        {
                            var nameCriteria = $"Table_Name = '{_tableName.ToLowerInvariant()}'";
                            return sqlite.GetSchema("Tables").Select(nameCriteria).Length > 0;
                        }
                        default:
                        {
                            var sqlTableExists = $"SELECT * FROM INFORMATION_SCHEMA.TABLES where table_name = '{(_dbType == CmtDbType.PostgreSql ? _tableName : _tableName.ToLowerInvariant())}'";
                            using var command = _typeHelper.GetCommand(cnn, sqlTableExists, null);
                            return command.ExecuteScalar() != null;
                        }
                    }
                }
            }, "Database table checker");
        }

        /// <summary>
        /// Gets name of the property for a given database field.
        /// </summary>
        /// <param name="name">Name of the column.</param>
        /// <returns>Property name.</returns>
        protected string GetFullPropertyName(string name)
        {
            // The map ignores case, so a column name such as "userid" resolves to the declared
            // "UserId"; a name not in the map is returned unchanged.
            if (!_propertyInfoMap.ContainsKey(name)) return name;
            return _propertyInfoMap[name].PropertyInfo.Name;
        }

        /// <summary>
        /// Gets the value of the property of the object using reflection.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="obj">Item instance.</param>
        /// <returns>Property value.</returns>
        protected object GetReflectedPropertyValue(string name, object obj)
        {
            // Reflection uses _type, so obj must be an instance of that type.
            return _type.InvokeMember(GetFullPropertyName(name), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, obj, null);
        }

        /// <summary>
        /// Sets the reflected property value.
        /// </summary>
        /// <param name="name">Name of column.</param>
        /// <param name="value">Property value.</param>
        /// <param name="setObj">Instance of item.</param>
        protected void SetReflectedPropertyValue(string name, object value, object setObj)
        {
            // The value must already be assignable to the property type, which SetRowValues
            // ensures by converting first.
            _type.InvokeMember(GetFullPropertyName(name), BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, setObj, new[] { value });
        }

        #endregion
    }

    #endregion
}
