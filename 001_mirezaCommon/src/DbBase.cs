/*
 * Maps the public properties of a reflected type to columns of a table with the type's name, on
 * SQLite or SQL Server. The constructor does several steps in order. It adjusts the connection
 * string, picks a type helper, collects property metadata into a case-insensitive map and creates
 * the table and its indexes when they are missing. Derived code then turns objects into parameters
 * with GetParameterCollection or GetParameterWithValue, runs SQL through ExecuteCommand, and fills
 * objects from readers with SetRowValues. Connection opening, command execution and the table
 * check go through one static RetryExecuter that all instances share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using mireza.Common;
using mireza.Common.Configuration;
using Newtonsoft.Json;
using NLog;

namespace mireza.Common
{
    /// <summary>
    /// Holds per-type mapping state; the instance's _dbType can be rewritten whenever a connection
    /// is opened.
    /// </summary>
    public class DbBase
    {
        public const int RETRY_COUNT = 20;
        public const int DB_MAX_SLEEP_TIME = 5000;
        protected static Logger _logger = LogManager.GetLogger("DbBase");
        /// <summary>
        /// Keyed by property name and ignoring case, so lowercased column names from a reader still
        /// find their property. For example, column "userid" finds property "UserId".
        /// </summary>
        protected Dictionary<string, CmtPropertyInfo> _propertyInfoMap = new Dictionary<string, CmtPropertyInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Static, so every instance and every table shares the same retry policy for connections,
        /// commands and existence checks.
        /// </summary>
        protected static IRetryExecuter RetryExecuter = RetryHelper.GetDefault();
        protected string _connectionString;
        /// <summary>
        /// Set by the constructor and overwritten in GetConnectionInternal from the class of the
        /// connection actually opened.
        /// </summary>
        protected CmtDbType _dbType = CmtDbType.Unknown;
        protected Type _type;
        protected string _tableName;
        protected string _normalizedPrimaryKeyName;
        protected string _primaryKeyName;
        protected IDbTypeHelper _typeHelper;
        /// <summary>
        /// Guards the one-time load of the static _secret so concurrent constructors fetch it once
        /// per process.
        /// </summary>
        private static readonly object _locker = new object();
        private static string _secret;
        /// <summary>
        /// True only when the incoming connection string contained the exact text ";encrypt=true".
        /// </summary>
        private bool _shouldEncrypt;

        /// <summary>
        /// Order matters here. _dbType must be set before CollectProperties, because Convert reads
        /// it to choose column types. The map and _typeHelper must both exist before EnsureTable,
        /// which builds columns from the map and opens connections through the helper.
        /// </summary>
        public DbBase(CmtDbType dbType, string connectionString, string databaseName, Type type, bool inheritedMembers)
        {
            _connectionString = connectionString;

            ConfigureSQLiteEncryptedDatabaseAccess();

            if (!string.IsNullOrEmpty(databaseName))
            {
                // The database name is lowercased with the invariant culture, so "Sales" becomes
                // ";database=sales".
                _connectionString += ";database=" + databaseName.ToLower(CultureInfo.InvariantCulture);
            }
            _type = type;
            _dbType = dbType;
            _typeHelper = DbTypeHelperFactory.Get(_dbType);

            // When inheritedMembers is false, DeclaredOnly limits the columns to properties
            // declared on the type itself.
            CollectProperties(_type, inheritedMembers ? BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance : BindingFlags.FlattenHierarchy | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

            // The table name is the CLR type's simple name, without its namespace.
            _tableName = _type.Name;
            EnsureTable();
        }


        /// <summary>
        /// Applies only to SQLite. It reads the "Data Source" file from the connection string and
        /// uses its own retry configuration, separate from the shared RetryExecuter. Pools are
        /// cleared first so no pooled connection keeps the file open, then the database file is
        /// removed, then its journal file.
        /// </summary>
        public void DeleteBackingFile()
        {
            if (_dbType == CmtDbType.Sqlite)
            {
                var stringStringDictionary = GetParsedConnectionString();
                // The lookup ignores case because of the parser's comparer. If there is no such
                // key, the indexer throws instead of returning null.
                var backingFile = stringStringDictionary["Data Source"];

                if (backingFile != null)
                {
                    var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 10, 10000));

                    // Ensure Connections are Closed
                    retryExecuter.Execute(() => SQLiteConnection.ClearAllPools(), "SQLite Clear All Pools");

                    // delete database
                    retryExecuter.Execute(() => SafeFileUtils.RemoveFileSafe(backingFile), "Delete SQLite file: " + backingFile);

                    // Sometimes the journal cannot be removed when the sqlite file is because the process has been stopped/killed
                    retryExecuter.Execute(() => SafeFileUtils.RemoveFileSafe(backingFile + "-journal"), "Delete SQLite journal file: " + backingFile + "-journal");
                }
            }
        }

        /// <summary>
        ///     Gets a "Dictionary" of connection string parts
        /// </summary>
        /// <returns>A Dictionary</returns>
        private Dictionary<string, string> GetParsedConnectionString()
        {
            // Splits on ';' and then '=', trimming keys and values. For example, "Data
            // Source=app.db; Version=3" gives {"Data Source":"app.db","Version":"3"}. A part
            // without '=' makes s[1] throw. A repeated key makes ToDictionary throw. A value
            // holding '=' keeps only the text before its second '='.
            return _connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(new[] { '=' }))
                .ToDictionary(s => s[0].Trim(), s => s[1].Trim(), StringComparer.InvariantCultureIgnoreCase);
        }

        public CmtDbType GetCmtDbType()
        {
            return _dbType;
        }


        /// <summary>
        ///     Remove the ";encrypt=true" string from the connection string, it break app.
        /// </summary>
        private void ConfigureSQLiteEncryptedDatabaseAccess()
        {
            // The match is ordinal and case-sensitive, so a flag in any other form is left in the
            // string and _shouldEncrypt stays false.
            var indexOf = _connectionString.Contains(";encrypt=true");
            if (indexOf)
            {
                _shouldEncrypt = true;
                _connectionString = _connectionString.Replace(";encrypt=true", ";SetDefaults=false");
                // _secret is loaded lazily and only once, then reused by every later encrypted
                // instance.
                lock (_locker)
                {
                    if (_secret == null)
                    {
                        _secret = LicenseSettings.GetSecret();
                    }
                }
            }
        }

        /// <summary>
        /// Properties carrying NotPersistableAttribute, including inherited ones, never become
        /// columns. Because the map ignores case, two properties differing only in case make Add
        /// throw ArgumentException.
        /// </summary>
        public void CollectProperties(Type type, BindingFlags flags)
        {
            var cmtPropertyInfos = type.GetProperties(flags)
            .Where(s => s.GetCustomAttributes(typeof(NotPersistableAttribute), true).Length == 0);
            foreach (var item in cmtPropertyInfos)
            {
                _propertyInfoMap.Add(item.Name, Convert(item));
            }
        }

        /// <summary>
        /// Combines attribute flags and provider type mapping from DbPropertyHelper into one
        /// CmtPropertyInfo. As a side effect it records the primary key names; if several
        /// properties are marked as primary keys, the last one processed wins.
        /// </summary>
        private CmtPropertyInfo Convert(PropertyInfo s)
        {
            bool allowNull, ignoreCase, isPrimaryKey, isSecondaryKey, isLongString, hasIndex, IgnoreDuplicates, HasMultiColumnIndex;
            DbPropertyHelper.GetAttributes(s, out allowNull, out isPrimaryKey, out IgnoreDuplicates, out ignoreCase,
                out isSecondaryKey, out isLongString, out hasIndex, out HasMultiColumnIndex, out SerializeAsType serializeAsType);

            bool isDbString, isByteList; Type resolvedType; DbType dbType; SqlDbType sqlType; bool IsObject, isList;
            DbPropertyHelper.GetPropertyDbTypes(_dbType, s, serializeAsType, out isDbString, out isByteList, out resolvedType, out dbType, out sqlType, out isList, out IsObject);

            if (isPrimaryKey)
            {
                _normalizedPrimaryKeyName = s.Name.ToLower(CultureInfo.InvariantCulture);
                _primaryKeyName = s.Name;
            }

            return new CmtPropertyInfo
            {
                PropertyInfo = s,
                AllowNull = allowNull,
                IgnoreDuplicates = IgnoreDuplicates,
                IgnoreCase = ignoreCase,
                IsPrimaryKey = isPrimaryKey,
                IsSecondaryKey = isSecondaryKey,
                IsLongString = isLongString,
                HasIndex = hasIndex,
                HasMultiColumnIndex = HasMultiColumnIndex,
                IsByteList = isByteList,
                IsDbString = isDbString,
                IsObject = IsObject,
                ResolvedType = resolvedType,
                SqliteType = dbType,
                SqlType = sqlType,
                SerializeAsType = serializeAsType
            };
        }

        /// <summary>
        /// Runs only for encrypted SQLite. It runs on the connection just opened, through the
        /// ExecuteCommand overload that reuses a given connection, so the key and settings apply to
        /// that connection before the caller uses it.
        /// </summary>
        private void ConfigureSqliteConnection(IDbConnection cnn)
        {
            // SQLite does not to have encryption "built-in" so they use a separately maintained library
            // The following PRAGMA statement are part of the Encrypted library functionality.
            if (_shouldEncrypt)
            {
                ExecuteCommand("PRAGMA key='" + _secret + "';", null, cnn);
                ExecuteCommand("PRAGMA synchronous=Off;", null, cnn);
                ExecuteCommand("PRAGMA journal_mode=Persist;", null, cnn);
            }
        }


        /// <summary>
        /// Returns an open connection after retries; the caller owns it and must dispose it.
        /// </summary>
        public IDbConnection GetConnection()
        {
            return RetryExecuter.Execute(GetConnectionInternal, "Database get connection");
        }

        protected IDbConnection GetConnectionInternal()
        {
            IDbConnection cnn = null;
            try
            {
                cnn = _typeHelper.GetConnection(_connectionString);
                cnn.Open();

                if (cnn is System.Data.SqlClient.SqlConnection)
                {
                    _dbType = CmtDbType.SqlServer;
                }
                else if (cnn is SQLiteConnection)
                {
                    _dbType = CmtDbType.Sqlite;
                    ConfigureSqliteConnection(cnn);
                }
                return cnn;
            }
            catch (Exception ex)
            {
                // close any open connections and free memory
                if (cnn != null)
                {
                    // Cleanup errors are swallowed so the original failure is the one that
                    // propagates.
                    try { cnn.Close(); } catch (Exception) { }
                    try { cnn.Dispose(); } catch (Exception) { }
                }

                // Still here - check inner exceptions for hints as to why the DB failed during startup
                if (ex.InnerException != null)
                {
                    // A missing native library usually surfaces wrapped in another exception, so
                    // that inner exception is thrown in place of the outer one.
                    if (ex.InnerException is DllNotFoundException)
                    {
                        // Pass the inner exception - this is likely where the issue is documented
                        throw ex.InnerException;
                    }
                }

                // Unknown exception - re-throw outer exception
                throw;
            }
        }

        /// <summary>
        /// Walks every reader column and looks up its property ignoring case. It converts the raw
        /// value according to the property's CLR type name, then assigns it through reflection.
        /// DBNull becomes null before conversion. Columns with no matching property are logged and
        /// skipped, so extra table columns do no harm.
        /// </summary>
        protected void SetRowValues(object setObj, IDataReader reader)
        {
            object value;
            string typeName;
            CmtPropertyInfo prop;

            for (int x = 0; x < reader.FieldCount; x++)
            {
                var columnName = reader.GetName(x);
                if (!_propertyInfoMap.ContainsKey(columnName))
                {
                    // Can occur if something text or html like is stored in a class's method's name, or
                    // if a model class is updated but the appropriate SQL ALTER TABLE scripts are not run to reflect this change in the table.
                    _logger.Debug("Unable to map found column '" + columnName + "' of table '" + _tableName + "' to property of type '" + _type.Name + "'. Skipping.");
                    continue;
                }

                prop = _propertyInfoMap[columnName];
                value = !reader.IsDBNull(x) ? reader[x] : null;
                typeName = prop.PropertyInfo.PropertyType.Name;
                // The switch is on the simple type Name, so a type such as Nullable<int>, named
                // "Nullable`1", falls to the default branch.
                switch (typeName)
                {
                    case "String":      // String                    
                        value = value?.ToString();
                        break;

                    case "Exception":
                        value = value.ToString();
                        break;

                    case "Int32":      // Int32
                        // Convert.ToInt32(null) returns 0, so a NULL column yields 0 here. The
                        // Int64, Single and Double cases likewise yield 0, and Boolean yields
                        // false.
                        value = System.Convert.ToInt32(value);
                        break;

                    case "Guid":      // Guid
                        // Surrounding whitespace is trimmed from the stored text before it is
                        // parsed as a Guid.
                        value = new Guid(value.ToString().Trim());
                        break;

                    case "Int64":     // Int64
                        value = System.Convert.ToInt64(value);
                        break;

                    case "Single":    // Single
                        value = System.Convert.ToSingle(value);
                        break;

                    case "Double":    // Double
                        value = System.Convert.ToDouble(value);
                        break;

                    case "Boolean":   // Boolean
                        value = System.Convert.ToBoolean(value);
                        break;

                    // Mirrors GetParameterWithValue. Lists of Boolean or Byte[] are read as
                    // serialized bytes, which matches the IsByteList write path; any other list is
                    // read as JSON text.
                    case "List`1":    // List<ISomething>
                        typeName = prop.PropertyInfo.PropertyType.GetGenericArguments()[0].Name;
                        if (typeName == "Boolean" || typeName == "Byte[]")
                        {
                            value = ConfigurationHelper.DeserializeFromBytes((byte[])value);
                        }
                        else
                        {
                            value = JsonConvert.DeserializeObject(value.ToString(), prop.PropertyInfo.PropertyType);
                        }
                        break;

                    case "Dictionary`2":      // Dictionary<string, ISomething>
                        value = JsonConvert.DeserializeObject(value.ToString(), prop.PropertyInfo.PropertyType);
                        break;

                    // DateTime and Byte[] values pass through exactly as the provider returned
                    // them.
                    case "DateTime":    // DateTime
                        break;

                    case "Byte[]":    // Byte[]
                        break;

                    default:
                        if (prop.PropertyInfo.PropertyType.IsEnum)
                        {
                            // Enum.Parse accepts either a member name or a numeric string, for
                            // example "Active" or "2".
                            value = Enum.Parse(prop.PropertyInfo.PropertyType, value.ToString());
                        }
                        else
                        {
                            var serializeAsType = prop.SerializeAsType;
                            // Binary mode expects the column to hold a byte[]; any other mode
                            // expects JSON text.
                            if (serializeAsType == SerializeAsType.Binary)
                            {
                                value = ConfigurationHelper.DeserializeFromBytes((byte[])value);
                            }
                            else
                            {
                                value = JsonConvert.DeserializeObject(value.ToString(), prop.PropertyInfo.PropertyType);
                            }
                        }
                        break;
                }

                // Assigns through reflection using the property's declared name, resolved from the
                // case-insensitive map.
                SetReflectedPropertyValue(columnName, value, setObj);
            }
        }

        /// <summary>
        /// Builds one parameter per mapped property, in the map's key order, with prefix + name as
        /// the parameter name. When GetParameter returns null, as it does for a null value on a
        /// property that is not an object, the parameter is skipped. The list can then be shorter
        /// than the names produced by GetColumns.
        /// </summary>
        protected List<IDbDataParameter> GetParameterCollection(object obj, string prefix = "")
        {
            var lst = new List<IDbDataParameter>();
            foreach (var columnName in _propertyInfoMap.Keys)
            {
                var parameter = GetParameter(columnName, prefix + columnName, obj);
                if (parameter == null)
                {
                    _logger.Warn("Got NULL parameter for name: {0}", columnName);
                    continue;
                }

                lst.Add(parameter);
            }
            return lst;
        }

        /// <summary>
        /// Returns null for a name that is not in the map. Branch order matters: strings come
        /// first, then byte lists, then object properties, then other lists, then dictionaries.
        /// Anything else is passed through as is.
        /// </summary>
        protected IDbDataParameter GetParameterWithValue(string propertyName, string paramName, object value, bool removeNulls = true)
        {
            if (!_propertyInfoMap.ContainsKey(propertyName))
            {
                return null;
            }

            var pi = _propertyInfoMap[propertyName];
            // Parameter names are lowercased to match the lowercased names that GetColumns
            // produces.
            paramName = paramName.ToLowerInvariant();
            var pt = pi.PropertyInfo.PropertyType;
            var param = GetBasicParameter(paramName, pi);

            if (pi.IsDbString)
            {
                // Store string types, as is using full values
                var s = EnsureStringValue(value, pi.IsLongString);
                if (removeNulls)
                {
                    s = s.Replace(System.Convert.ToChar(0).ToString(CultureInfo.InvariantCulture), string.Empty);
                }
                param.Value = s;
            }
            else if (pi.IsByteList)
            {
                param.Value = ConfigurationHelper.SerializeAsBytes(value);
            }
            else if (pi.IsObject)
            {
                var serializeAsType = pi.SerializeAsType;
                if (serializeAsType == SerializeAsType.Binary)
                {
                    param.Value = ConfigurationHelper.SerializeAsBytes(value);
                }
                else
                {
                    param.Value = JsonConvert.SerializeObject(value);
                }
            }
            else if (!pt.Name.Equals("Byte[]") && typeof(IList).IsAssignableFrom(pt))
            {
                param.Value = JsonConvert.SerializeObject(value);
            }
            else if (pt.IsGenericType &&
                     pt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                param.Value = JsonConvert.SerializeObject(value);
            }
            else
            {
                param.Value = value;
            }

            return param;
        }

        /// <summary>
        /// Reads the property by reflection. A null value produces a parameter only for properties
        /// flagged IsObject; in every other case null is returned and the caller skips it.
        /// </summary>
        protected IDbDataParameter GetParameter(string propertyName, string paramName, object obj)
        {
            var value = GetReflectedPropertyValue(propertyName, obj);
            if (value == null)
            {
                // Only Object types can be null right now....
                var pi = _propertyInfoMap[propertyName];
                if (pi != null && pi.IsObject)
                {
                    // Return a parameter that is actually NULL
                    var param = GetParameterWithValue(propertyName, paramName, value);
                    if (param != null)
                    {
                        return param;
                    }
                }
                return null;
            }
            return GetParameterWithValue(propertyName, paramName, value);
        }

        /// <summary>
        /// The limit is halved, giving 500,000,000 characters for long strings and 1024 otherwise.
        /// For example, a 1500-character string with t false returns its first 1024 characters.
        /// </summary>
        private static string EnsureStringValue(object s, bool t)
        {
            var str = s.ToString();
            var length = t ? 1000000000 : 2048;
            if (str.Length <= length / 2)
            {
                return str;
            }
            return str.Substring(0, length / 2);
        }

        /// <summary>
        /// Sets the provider type from the cached metadata: DbType for SQLite, and SqlDbType after
        /// casting to SqlParameter for SQL Server. Any other _dbType throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected IDbDataParameter GetBasicParameter(string paramName, CmtPropertyInfo pi)
        {
            var dbParameter = _typeHelper.GetParameter(paramName, ParameterDirection.Input);

            switch (_dbType)
            {
                case CmtDbType.Sqlite:
                    dbParameter.DbType = pi.SqliteType;
                    break;

                case CmtDbType.SqlServer:
                    ((System.Data.SqlClient.SqlParameter)dbParameter).SqlDbType = pi.SqlType;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return dbParameter;
        }

        /// <summary>
        /// Uses the caller's connection and transaction, so every retry runs on that same
        /// connection. Clearing the parameters in finally detaches them, so the same parameter
        /// objects can be added again on a retry.
        /// </summary>
        protected int ExecuteCommand(IDbConnection sqlConnection, IDbTransaction transaction, string command, List<IDbDataParameter> pc)
        {
            return RetryExecuter.Execute(() =>
            {
                using (var sqlCommand = _typeHelper.GetCommand(sqlConnection, command, transaction))
                {
                    try
                    {
                        if (pc != null)
                        {
                            foreach (var parameter in pc)
                            {
                                if (parameter != null)
                                {
                                    sqlCommand.Parameters.Add(parameter);
                                }
                            }
                        }
                        return sqlCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                        sqlCommand.Parameters.Clear();
                    }
                }
            }, "Database command execution");
        }

        /// <summary>
        /// Removes every row only if the table exists. SQLite has no TRUNCATE statement, so it uses
        /// DELETE instead.
        /// </summary>
        public void Clear()
        {
            if (Exists())
            {
                if (_dbType == CmtDbType.Sqlite)
                {
                    ExecuteCommand(string.Format("DELETE FROM {0}", _tableName), new List<IDbDataParameter>());
                }
                else
                {
                    ExecuteCommand(string.Format("TRUNCATE TABLE {0}", _tableName), new List<IDbDataParameter>());
                }
            }
        }

        /// <summary>
        /// A supplied connection is used and left open. Otherwise a fresh one is opened through
        /// GetConnectionInternal, which avoids a second retry layer, and is disposed after the
        /// command. The whole attempt sits inside the shared retry.
        /// </summary>
        protected int ExecuteCommand(string command, List<IDbDataParameter> pc, IDbConnection connection = null)
        {
            return RetryExecuter.Execute(() =>
            {
                if (connection != null)
                {
                    return ExecuteCommandInternal(command, pc, connection);
                }
                using (var newConnection = GetConnectionInternal())
                {
                    return ExecuteCommandInternal(command, pc, newConnection);
                }
            }, "Database command execution");
        }

        private int ExecuteCommandInternal(string command, List<IDbDataParameter> pc, IDbConnection connection)
        {
            using (var sqlCommand = _typeHelper.GetCommand(connection, command.ToString(CultureInfo.InvariantCulture)))
            {
                try
                {
                    if (pc != null)
                    {
                        foreach (var parameter in pc)
                        {
                            if (parameter != null)
                            {
                                sqlCommand.Parameters.Add(parameter);
                            }
                        }
                    }
                    return sqlCommand.ExecuteNonQuery();
                }
                finally
                {
                    // Detaches the parameters so they are not held by this disposed command and
                    // can be reused on a retry.
                    sqlCommand.Parameters.Clear();
                }
            }
        }

        protected string GetColumns(List<string> names, string prefix = "")
        {
            // Lowercases each name and puts the prefix in front. For example, prefix "@" on
            // ["Id","Name"] gives "@id,@name", matching the lowercased parameter names.
            return string.Join(",", names.Select(s => prefix + s.ToLower(CultureInfo.InvariantCulture)));
        }

        protected string GetColumns(string prefix = "")
        {
            // Follows the same key order as GetParameterCollection, so the column list and the
            // parameter list line up unless a parameter was skipped.
            return string.Join(",", _propertyInfoMap.Keys.Select(s => prefix + s.ToLower(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Runs under a named global mutex per table so separate processes do not try to create the
        /// same table at once. SQLite checks Exists first. SQL Server wraps the creation in an IF
        /// NOT EXISTS batch. Other database types build nothing and run nothing.
        /// </summary>
        protected void EnsureTable()
        {
            MutexLocker.LockAndExecute(() =>
            {
                var sb = new StringBuilder();
                switch (_dbType)
                {
                    case CmtDbType.Sqlite:
                        if (!Exists())
                        {
                            sb.Append(GetCreateTableQuery());
                        }
                        break;

                    case CmtDbType.SqlServer:
                        // The existence test compares against the lowercased table name.
                        sb.AppendLine(string.Format("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES where table_name = '{0}')", _tableName.ToLowerInvariant()));
                        sb.AppendLine("BEGIN " + GetCreateTableQuery() + " END");
                        break;
                }

                if (sb.Length > 0)
                {
                    ExecuteCommand(sb.ToString(), new List<IDbDataParameter>());
                }
            }, "Global\\DatabaseTableCreation_" + _tableName);
        }

        private string GetCreateTableQuery()
        {
            var sb = new StringBuilder();
            // Table creation and every index statement are sent together as one batch.
            sb.AppendLine("CREATE TABLE " + _tableName + " " + BuildCreateColumnsQuery() + ";");
            sb.AppendLine(BuildCreateSingleColumnIndiciesQuery());
            sb.AppendLine(BuildCreateMultiColumnIndiciesQuery());
            return sb.ToString();
        }

        protected string BuildCreateColumnsQuery()
        {
            return "(" + string.Join(",", (_propertyInfoMap.Values.Select(s => DbPropertyHelper.PropertyInfoToColumnName(s, _dbType, _tableName)))) + ")";
        }

        private string BuildCreateSingleColumnIndiciesQuery()
        {
            var sb = new StringBuilder();
            foreach (var item in _propertyInfoMap.Values.Where(s => s.HasIndex))
            {
                // Produces, for property Name on table Customer, "CREATE INDEX Name_Customer_Index
                // ON Customer (Name);".
                sb.Append(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({0});", item.PropertyInfo.Name, _tableName));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Groups properties by index name, each entry keyed by its Order, so every named index
        /// lists its columns in ascending Order.
        /// </summary>
        private string BuildCreateMultiColumnIndiciesQuery()
        {
            var sb = new StringBuilder();

            // find out what indexes will be required based upon the columns supplied in the class
            // the class's properties will group all the columns that are included in an index together
            // along with their targeted position within the index.
            var totalMultiColumnIndexes = new Dictionary<string, SortedList<int, string>>();
            foreach (var item in _propertyInfoMap.Values.Where(s => s.HasMultiColumnIndex))
            {
                CheckPropertyForMultiColumnIndex(item, totalMultiColumnIndexes);
            }

            // Create Indexes
            foreach (var x in totalMultiColumnIndexes)
            {
                if (x.Value != null && x.Value.Values.Count > 0)
                {
                    // For example, index "ix" on table T with property A at Order 1 and B at Order
                    // 0 gives "CREATE INDEX ix_T_Index ON T (B,A);".
                    sb.Append(string.Format("CREATE INDEX {0}_{1}_Index ON {1} ({2});", x.Key, _tableName, string.Join(",", x.Value.Values)));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every CreateMultiColumnIndexAttribute with a non-blank Name adds this property under
        /// that name at its Order. Two properties sharing one name and Order make SortedList.Add
        /// throw ArgumentException. When indexNames is given, it collects each index name seen.
        /// </summary>
        protected void CheckPropertyForMultiColumnIndex(CmtPropertyInfo prop, Dictionary<string, SortedList<int, string>> multiColumnIndexes, HashSet<string> indexNames = null)
        {
            var multiIndexes = prop.PropertyInfo.GetCustomAttributes(typeof(CreateMultiColumnIndexAttribute), true);
            foreach (var attr in multiIndexes)
            {
                var createMultiColumnIndexAttribute = attr as CreateMultiColumnIndexAttribute;
                var indexNameOrder = createMultiColumnIndexAttribute;
                if (createMultiColumnIndexAttribute != null && !string.IsNullOrWhiteSpace(indexNameOrder.Name))
                {
                    if (multiColumnIndexes.ContainsKey(indexNameOrder.Name))
                    {
                        multiColumnIndexes[indexNameOrder.Name].Add(indexNameOrder.Order, prop.PropertyInfo.Name);
                    }
                    else
                    {
                        var indexSortList = new SortedList<int, string> { { indexNameOrder.Order, prop.PropertyInfo.Name } };
                        multiColumnIndexes.Add(indexNameOrder.Name, indexSortList);
                    }

                    if (indexNames != null)
                    {
                        indexNames.Add(indexNameOrder.Name);
                    }
                }
            }
        }


        /// <summary>
        /// Opens its own connection on each attempt. For SQLite it filters the schema's "Tables"
        /// table by name. For SQL Server it queries INFORMATION_SCHEMA, where ExecuteScalar returns
        /// null when no row matches.
        /// </summary>
        protected bool Exists()
        {
            return RetryExecuter.Execute(() =>
            {
                using (var connection = GetConnectionInternal())
                {
                    var sqLiteConnection = connection as SQLiteConnection;
                    if (sqLiteConnection != null)
                    {
                        var whereCondition = "Table_Name = '" + _tableName.ToLowerInvariant() + "'";
                        var condition = sqLiteConnection.GetSchema("Tables").Select(whereCondition);
                        return condition.Length != 0;
                    }

                    var exists = string.Format("SELECT * FROM INFORMATION_SCHEMA.TABLES where table_name = '{0}'", _tableName.ToLowerInvariant());
                    using (var cmd = _typeHelper.GetCommand(connection, exists.ToString(CultureInfo.InvariantCulture)))
                    {
                        return cmd.ExecuteScalar() != null;
                    }
                }
            }, "Database table checker");
        }



        /// <summary>
        /// Turns a name of any casing into the property's declared name; names not in the map are
        /// returned unchanged.
        /// </summary>
        protected string GetFullPropertyName(string name)
        {
            if (!_propertyInfoMap.ContainsKey(name))
            {
                return name;
            }
            return _propertyInfoMap[name].PropertyInfo.Name;
        }

        protected object GetReflectedPropertyValue(string name, object obj)
        {
            // Reads a public instance property by reflection on _type, so obj must be an instance
            // of that type.
            return _type.InvokeMember(GetFullPropertyName(name), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, obj, null);
        }

        protected void SetReflectedPropertyValue(string name, object value, object setObj)
        {
            // Sets the public instance property by reflection, wrapping the value in a one-element
            // argument array.
            _type.InvokeMember(GetFullPropertyName(name), BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty,
                null, setObj, new [] { value });
        }
    }
}
