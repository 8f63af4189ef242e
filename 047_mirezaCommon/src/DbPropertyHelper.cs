using System.Text;
using System.Data;
using System.Reflection;

namespace mireza.Common
{
    /// <summary>
    /// How a persisted property is stored: its attributes ([PrimaryKey], [AllowNull], [Constraint],
    /// [LongText], [CreateIndex], [CreateMultiColumnIndex], [SerializeAs]), its column type on
    /// SQLite and SQL Server, and its column definition. Strings, Guids and enums are stored as
    /// text; lists of bool or byte[] as bytes; other lists and objects serialized (JSON text, or
    /// binary with SerializeAs Binary). PostgreSQL takes the column types of the SQLite type.
    /// </summary>
    public static class DbPropertyHelper
    {
        /// <summary>
        /// Longest indexable string column on SQL Server (its 900-byte key limit in NVARCHAR).
        /// </summary>
        public const int MaxKeyStringLength = 450;

        public static void GetPropertyInfoAttributes(PropertyInfo prop, out bool allowNull, out bool isPrimaryKey,
            out bool ignoreDuplicates, out bool ignoreCase, out bool isSecondaryKey, out bool isLongString,
            out bool hasIndex, out bool hasMultiColumnIndex, out SerializeAsType serializeAs)
        {
            var type = prop.PropertyType;
            allowNull = !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            var allowNullAttribute = prop.GetCustomAttribute<AllowNullAttribute>(true);
            if (allowNullAttribute != null)
            {
                allowNull = allowNullAttribute.AllowNull;
            }

            var primaryKey = prop.GetCustomAttribute<PrimaryKeyAttribute>(false);
            isPrimaryKey = primaryKey?.PrimaryKey ?? false;
            ignoreDuplicates = primaryKey?.IgnoreDuplicates ?? false;
            ignoreCase = primaryKey?.CaseInsensitive ?? false;
            if (isPrimaryKey)
            {
                allowNull = false;
            }

            isSecondaryKey = prop.GetCustomAttribute<ConstraintAttribute>(true)?.Constraint ?? false;
            isLongString = prop.GetCustomAttribute<LongTextAttribute>(true)?.LongText ?? false;
            hasIndex = prop.GetCustomAttribute<CreateIndexAttribute>(true)?.CreateIndex ?? false;
            hasMultiColumnIndex = prop.GetCustomAttributes<CreateMultiColumnIndexAttribute>(true).Any();
            serializeAs = prop.GetCustomAttribute<SerializeAsAttribute>(true)?.AsType ?? SerializeAsType.Default;
        }

        public static void DeterminePropertyType(CmtDbType dbType, PropertyInfo prop, SerializeAsType serializeAs,
            out bool isDbString, out bool isByteList, out Type resolvedType, out DbType sqliteType, out SqlDbType sqlType,
            out bool isObject)
        {
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            isDbString = false;
            isByteList = false;
            isObject = false;

            if (type == typeof(string) || type == typeof(Guid) || type.IsEnum || type == typeof(char))
            {
                isDbString = true;
                resolvedType = typeof(string);
                sqliteType = DbType.String;
                sqlType = SqlDbType.NVarChar;
                return;
            }

            if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(ushort) || type == typeof(sbyte))
            {
                Set(type == typeof(int) ? typeof(int) : type, DbType.Int32, SqlDbType.Int, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(long) || type == typeof(uint))
            {
                Set(type, DbType.Int64, SqlDbType.BigInt, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(float))
            {
                Set(type, DbType.Single, SqlDbType.Real, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(double))
            {
                Set(type, DbType.Double, SqlDbType.Float, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(decimal))
            {
                Set(type, DbType.Decimal, SqlDbType.Decimal, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(bool))
            {
                Set(type, DbType.Boolean, SqlDbType.Bit, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(DateTime))
            {
                Set(type, DbType.DateTime, SqlDbType.DateTime2, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type == typeof(byte[]))
            {
                Set(type, DbType.Binary, SqlDbType.VarBinary, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                && (type.GetGenericArguments()[0] == typeof(bool) || type.GetGenericArguments()[0] == typeof(byte[])))
            {
                isByteList = true;
                Set(typeof(byte[]), DbType.Binary, SqlDbType.VarBinary, out resolvedType, out sqliteType, out sqlType);
                return;
            }

            isObject = true;
            if (serializeAs == SerializeAsType.Binary)
            {
                Set(typeof(byte[]), DbType.Binary, SqlDbType.VarBinary, out resolvedType, out sqliteType, out sqlType);
            }
            else
            {
                Set(typeof(string), DbType.String, SqlDbType.NVarChar, out resolvedType, out sqliteType, out sqlType);
            }
        }

        /// <summary>
        /// The column definition: name, type, NOT NULL where nulls are not allowed, the primary
        /// key (SQLite ignores a duplicate insert when IgnoreDuplicates is set; SQL Server names
        /// the key PK_table), case-insensitive text on SQLite, and a unique constraint for a
        /// [Constraint] property.
        /// </summary>
        public static string BuildDatabaseFieldDefinition(this CmtPropertyInfo field, CmtDbType dbType, string tableName)
        {
            var name = field.PropertyInfo.Name;
            var definition = new StringBuilder(name).Append(' ').Append(GetColumnType(field, dbType));
            if (!field.AllowNull)
            {
                definition.Append(" NOT NULL");
            }

            if (dbType == CmtDbType.Sqlite)
            {
                if (field.IgnoreCase && field.IsDbString)
                {
                    definition.Append(" COLLATE NOCASE");
                }

                if (field.IsPrimaryKey)
                {
                    definition.Append(" PRIMARY KEY");
                    if (field.IgnoreDuplicates)
                    {
                        definition.Append(" ON CONFLICT IGNORE");
                    }
                }
                else if (field.IsSecondaryKey)
                {
                    definition.Append(" UNIQUE");
                }
            }
            else if (dbType == CmtDbType.PostgreSql)
            {
                if (field.IsPrimaryKey)
                {
                    definition.Append(" PRIMARY KEY");
                }
                else if (field.IsSecondaryKey)
                {
                    definition.Append(" UNIQUE");
                }
            }
            else
            {
                if (field.IsPrimaryKey)
                {
                    definition.Append($" CONSTRAINT PK_{tableName} PRIMARY KEY");
                    if (field.IgnoreDuplicates)
                    {
                        definition.Append(" WITH (IGNORE_DUP_KEY = ON)");
                    }
                }
                else if (field.IsSecondaryKey)
                {
                    definition.Append($" CONSTRAINT UQ_{tableName}_{name} UNIQUE");
                }
            }

            return definition.ToString();
        }

        private static string GetColumnType(CmtPropertyInfo field, CmtDbType dbType)
        {
            if (dbType == CmtDbType.Sqlite)
            {
                switch (field.SqliteType)
                {
                    case DbType.String: return "TEXT";
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.Boolean: return "INTEGER";
                    case DbType.Single:
                    case DbType.Double: return "REAL";
                    case DbType.Decimal: return "NUMERIC";
                    case DbType.DateTime: return "DATETIME";
                    default: return "BLOB";
                }
            }

            if (dbType == CmtDbType.PostgreSql)
            {
                switch (field.SqliteType)
                {
                    case DbType.String: return "TEXT";
                    case DbType.Int32: return "INTEGER";
                    case DbType.Int64: return "BIGINT";
                    case DbType.Boolean: return "BOOLEAN";
                    case DbType.Single: return "REAL";
                    case DbType.Double: return "DOUBLE PRECISION";
                    case DbType.Decimal: return "NUMERIC";
                    case DbType.DateTime: return "TIMESTAMP";
                    default: return "BYTEA";
                }
            }

            switch (field.SqlType)
            {
                case SqlDbType.NVarChar:
                    var keyed = field.IsPrimaryKey || field.IsSecondaryKey || field.HasIndex || field.HasMultiColumnIndex;
                    return keyed && !field.IsLongString && !field.IsObject ? $"NVARCHAR({MaxKeyStringLength})" : "NVARCHAR(MAX)";
                case SqlDbType.Int: return "INT";
                case SqlDbType.BigInt: return "BIGINT";
                case SqlDbType.Real: return "REAL";
                case SqlDbType.Float: return "FLOAT";
                case SqlDbType.Decimal: return "DECIMAL(38,10)";
                case SqlDbType.Bit: return "BIT";
                case SqlDbType.DateTime2: return "DATETIME2";
                default: return "VARBINARY(MAX)";
            }
        }

        private static void Set(Type type, DbType dbType, SqlDbType sqlDbType, out Type resolvedType, out DbType sqliteType, out SqlDbType sqlType)
        {
            resolvedType = type;
            sqliteType = dbType;
            sqlType = sqlDbType;
        }
    }
}
