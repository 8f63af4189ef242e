/*
 * Turns a reflected property into column metadata and DDL for SQLite or SQL Server.
 * ReadPropertyAttributes scans the property's custom attributes for nullability, key, long-text,
 * index and serialization settings; MapDbTypes picks the engine's parameter type, the matching CLR
 * type and flags for values needing conversion; BuildColumnSql takes a CmtPropertyInfo carrying
 * those results and writes one column definition. All three dispatch on the property type's simple
 * Name, so generic collections are matched by arity-suffixed names such as List`1 and
 * Dictionary`2, and any type not listed is handled as an enum or as a serialized object.
 */
using System;
using mireza.Common;

internal sealed class ColumnSchemaBuilder
{
    public ColumnSchemaBuilder()
    {
    }
    /// <summary>
    /// Every out value gets its default first, then each attribute can only raise its own flag: an
    /// attribute that is switched off leaves the default, so no later attribute undoes an earlier
    /// true (or, for AllowNull, an earlier false).
    /// </summary>
    public static void ReadPropertyAttributes(System.Reflection.PropertyInfo propertyInfo, out bool allowNull, out bool primaryKey, out bool ignoreDuplicates, out bool ignoreCase, out bool constraint, out bool longString, out bool createIndex, out bool createMultiColumnIndex, out SerializeAsType serializeAsType)
    {
        allowNull = true;
        primaryKey = false;
        ignoreDuplicates = false;
        ignoreCase = false;
        constraint = false;
        longString = false;
        createIndex = false;
        createMultiColumnIndex = false;
        serializeAsType = SerializeAsType.Default;
        // Attributes are read with inherit false, and each one is tested against every attribute
        // kind below.
        foreach (Attribute attribute in propertyInfo.GetCustomAttributes(false))
        {
            var allowNullAttribute = attribute as AllowNullAttribute;
            if (allowNullAttribute != null)
            {
                if (!allowNullAttribute.AllowNull)
                {
                    allowNull = false;
                }
            }
            var constraintAttribute = attribute as ConstraintAttribute;
            if (constraintAttribute != null)
            {
                if (constraintAttribute.Constraint)
                {
                    constraint = true;
                }
            }
            var primaryKeyAttribute = attribute as PrimaryKeyAttribute;
            if (primaryKeyAttribute != null)
            {
                if (primaryKeyAttribute.PrimaryKey)
                {
                    primaryKey = true;
                    // IgnoreDuplicates and CaseInsensitive are copied only from a primary-key
                    // attribute whose PrimaryKey is true; otherwise both stay false.
                    ignoreDuplicates = primaryKeyAttribute.IgnoreDuplicates;
                    ignoreCase = primaryKeyAttribute.CaseInsensitive;
                }
            }
            var longtextAttribute = attribute as LongTextAttribute;
            if (longtextAttribute != null)
            {
                if (longtextAttribute.LongText)
                {
                    longString = true;
                }
            }
            var indexAttribute = attribute as CreateIndexAttribute;
            if (indexAttribute != null)
            {
                if (indexAttribute.CreateIndex)
                {
                    createIndex = true;
                }
            }
            var multiIndexAttribute = attribute as CreateMultiColumnIndexAttribute;
            if (multiIndexAttribute != null)
            {
                // A multi-column index is flagged by the attribute carrying a non-blank Name
                // rather than a boolean; the name itself is not passed back.
                if (!string.IsNullOrWhiteSpace(multiIndexAttribute.Name))
                {
                    createMultiColumnIndex = true;
                }
            }
            var typeAttribute = attribute as SerializeAsAttribute;
            if (typeAttribute != null)
            {
                // Overwritten by each SerializeAs attribute met, so the last one returned wins;
                // without one it stays Default, which the type mapping treats as text.
                serializeAsType = typeAttribute.AsType;
            }
        }
    }
    /// <summary>
    /// Resolves, for the chosen engine only, the parameter type, the matching CLR type and flags
    /// marking values kept as strings, byte lists, serialized objects or dictionaries; the other
    /// engine's type output keeps its default.
    /// </summary>
    public static void MapDbTypes(
        CmtDbType cmtDbType,
        System.Reflection.PropertyInfo propertyInfo,
        SerializeAsType serializeAsType,
        out bool property_is_db_string,
        out bool property_is_byte_list,
        out Type resolvedType,
        out System.Data.DbType sqliteType,
        out System.Data.SqlDbType sqlType,
        out bool isDbObject,
        out bool isDbObjectDictionary)
    {
        // Defaults describe a string column; branches that leave an output unassigned rely on
        // them, such as the SQL Server enum case for resolvedType and every branch for the other
        // engine's type.
        property_is_db_string = false;
        property_is_byte_list = false;
        isDbObject = false;
        isDbObjectDictionary = false;
        sqliteType = System.Data.DbType.String;
        resolvedType = typeof(string);
        sqlType = System.Data.SqlDbType.NVarChar;
        switch (cmtDbType)
        {
            case CmtDbType.Sqlite:
                // Matching is by simple name, so a List<string> property reads as List`1 and only
                // its first type argument decides the storage.
                switch (propertyInfo.PropertyType.Name)
                {
                    case "String":
                        property_is_db_string = true;
                        sqliteType = System.Data.DbType.String;
                        resolvedType = typeof(string);
                        break;
                    case "Int32":
                        sqliteType = System.Data.DbType.Int32;
                        resolvedType = typeof(Int32);
                        break;
                    case "Int64":
                        sqliteType = System.Data.DbType.Int64;
                        resolvedType = typeof(Int64);
                        break;
                    case "Boolean":
                        sqliteType = System.Data.DbType.Boolean;
                        resolvedType = typeof(Boolean);
                        break;
                    case "Single":
                    // A float property is widened: both Single and Double map to a Double column
                    // and resolvedType Double.
                    case "Double":
                        sqliteType = System.Data.DbType.Double;
                        resolvedType = typeof(Double);
                        break;
                    case "DateTime":
                        sqliteType = System.Data.DbType.DateTime;
                        resolvedType = typeof(DateTime);
                        break;
                    case "Guid":
                    // Guid and Exception values are kept as text and flagged like String and enums
                    // through property_is_db_string.
                    case "Exception":
                        property_is_db_string = true;
                        sqliteType = System.Data.DbType.String;
                        resolvedType = typeof(string);
                        break;
                    case "Byte[]":
                        sqliteType = System.Data.DbType.Object;
                        resolvedType = typeof(byte[]);
                        break;
                    case "List`1":
                        // List<bool> and List<byte[]> become one binary value flagged as a byte
                        // list; any other element type, e.g. List<int>, is stored as text.
                        switch (propertyInfo.PropertyType.GetGenericArguments()[0].Name)
                        {
                            case "Boolean":
                            case "Byte[]":
                                sqliteType = System.Data.DbType.Object;
                                resolvedType = typeof(byte[]);
                                property_is_byte_list = true;
                                break;
                            default:
                                sqliteType = System.Data.DbType.String;
                                resolvedType = typeof(string);
                                break;
                        }
                        break;
                    case "Dictionary`2":
                        // Dictionaries of any key and value types are stored as text and flagged
                        // for dictionary conversion.
                        isDbObjectDictionary = true;
                        sqliteType = System.Data.DbType.String;
                        resolvedType = typeof(string);
                        break;
                    default:
                        // Enums are stored as text; any other unlisted type is a serialized
                        // object, kept as binary when SerializeAs is Binary and as text otherwise.
                        if (propertyInfo.PropertyType.IsEnum)
                        {
                            property_is_db_string = true;
                            sqliteType = System.Data.DbType.String;
                            resolvedType = typeof(string);
                        }
                        else
                        {
                            isDbObject = true;
                            if (serializeAsType == SerializeAsType.Binary)
                            {
                                sqliteType = System.Data.DbType.Object;
                                resolvedType = typeof(byte[]);
                            }
                            else
                            {
                                sqliteType = System.Data.DbType.String;
                                resolvedType = typeof(string);
                            }
                        }
                        break;
                }
                break;
            case CmtDbType.SqlServer:
                // Same branches as SQLite with SQL Server types: Int, BigInt, Bit, Float for both
                // floating types, DateTime, NVarChar for text and VarBinary for binary.
                switch (propertyInfo.PropertyType.Name)
                {
                    case "String":
                        property_is_db_string = true;
                        sqlType = System.Data.SqlDbType.NVarChar;
                        resolvedType = typeof(string);
                        break;
                    case "Int32":
                        sqlType = System.Data.SqlDbType.Int;
                        resolvedType = typeof(Int32);
                        break;
                    case "Int64":
                        sqlType = System.Data.SqlDbType.BigInt;
                        resolvedType = typeof(Int64);
                        break;
                    case "Boolean":
                        sqlType = System.Data.SqlDbType.Bit;
                        resolvedType = typeof(Boolean);
                        break;
                    case "Single":
                    case "Double":
                        sqlType = System.Data.SqlDbType.Float;
                        resolvedType = typeof(Double);
                        break;
                    case "DateTime":
                        sqlType = System.Data.SqlDbType.DateTime;
                        resolvedType = typeof(DateTime);
                        break;
                    case "Guid":
                    case "Exception":
                        property_is_db_string = true;
                        sqlType = System.Data.SqlDbType.NVarChar;
                        resolvedType = typeof(string);
                        break;
                    case "Byte[]":
                        sqlType = System.Data.SqlDbType.VarBinary;
                        resolvedType = typeof(byte[]);
                        break;
                    case "List`1":
                        switch (propertyInfo.PropertyType.GetGenericArguments()[0].Name)
                        {
                            case "Boolean":
                            case "Byte[]":
                                sqlType = System.Data.SqlDbType.VarBinary;
                                resolvedType = typeof(byte[]);
                                property_is_byte_list = true;
                                break;
                            default:
                                sqlType = System.Data.SqlDbType.NVarChar;
                                resolvedType = typeof(string);
                                break;
                        }
                        break;
                    case "Dictionary`2":
                        isDbObjectDictionary = true;
                        sqlType = System.Data.SqlDbType.NVarChar;
                        resolvedType = typeof(string);
                        break;
                    default:
                        if (propertyInfo.PropertyType.IsEnum)
                        {
                            property_is_db_string = true;
                            // resolvedType is not assigned here and keeps typeof(string) from the
                            // defaults, as in the SQLite enum case.
                            sqlType = System.Data.SqlDbType.NVarChar;
                        }
                        else
                        {
                            if (serializeAsType == SerializeAsType.Binary)
                            {
                                sqlType = System.Data.SqlDbType.VarBinary;
                                resolvedType = typeof(byte[]);
                            }
                            else
                            {
                                sqlType = System.Data.SqlDbType.NVarChar;
                                resolvedType = typeof(string);
                            }

                            isDbObject = true;
                        }
                        break;
                }
                break;
            default:
                // Any engine value other than Sqlite or SqlServer throws.
                throw new ArgumentOutOfRangeException();
        }
    }
    /// <summary>
    /// Writes one column definition: the property name, a space, the engine's column type, then a
    /// key clause or NOT NULL. databaseName only prefixes the constraint names. For an engine value
    /// other than the two handled no case matches and the result is just the name and a space.
    /// </summary>
    public static string BuildColumnSql(CmtPropertyInfo wrapper, CmtDbType cmtDbType, string databaseName)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(wrapper.PropertyInfo.Name + " ");

        switch (cmtDbType)
        {
            case CmtDbType.SqlServer:
                switch (wrapper.PropertyInfo.PropertyType.Name)
                {
                    case "String":
                        // A string key stays nvarchar(2048) even when long text is asked for,
                        // because SQL Server cannot use an nvarchar(max) column as an index key;
                        // only a non-key long string gets nvarchar(max).
                        if (wrapper.IsLongString && wrapper.IsPrimaryKey)
                        {
                            sb.Append("nvarchar(2048)");
                        }
                        else if (wrapper.IsLongString)
                        {
                            sb.Append("nvarchar(max)");
                        }
                        else
                        {
                            sb.Append("nvarchar(2048)");
                        }
                        break;
                    case "Exception":
                        sb.Append("nvarchar(2048)");
                        break;
                    case "Int32":
                        sb.Append("int");
                        break;
                    case "Int64":
                        sb.Append("bigint");
                        break;
                    case "Boolean":
                        sb.Append("bit");
                        break;
                    case "Single":
                    case "Double":
                        sb.Append("float");
                        break;
                    case "DateTime":
                        sb.Append("datetime");
                        break;
                    case "Guid":
                        // A Guid's text form is 36 characters, well within 255.
                        sb.Append("nvarchar(255)");
                        break;
                    case "Byte[]":
                        sb.Append("varbinary(max)");
                        break;
                    case "List`1":
                        switch (wrapper.PropertyInfo.PropertyType.GetGenericArguments()[0].Name)
                        {
                            case "Boolean":
                            case "Byte[]":
                                sb.Append("varbinary(max)");
                                break;
                            default:
                                sb.Append("nvarchar(max)");
                                break;
                        }
                        break;
                    case "Dictionary`2":
                        sb.Append("nvarchar(max)");
                        break;
                    default:
                        // Enums get nvarchar(2048); other objects follow SerializeAs exactly as
                        // MapDbTypes does, varbinary(max) for Binary and nvarchar(max) otherwise.
                        if (wrapper.PropertyInfo.PropertyType.IsEnum)
                        {
                            sb.Append("nvarchar(2048)");
                        }
                        else
                        {
                            if (wrapper.SerializeAsType == SerializeAsType.Binary)
                            {
                                sb.Append("varbinary(max)");
                            }
                            else
                            {
                                sb.Append("nvarchar(max)");
                            }
                        }
                        break;
                }
                if (wrapper.IsPrimaryKey)
                {
                    // Collation is set only on character key columns: CI_AI compares case- and
                    // accent-insensitively, CS_AS compares both sensitively.
                    bool isTextKey = sb.ToString().Substring(wrapper.PropertyInfo.Name.Length + 1).StartsWith("nvarchar");
                    // The type text starts right after the name and its space: for a property Id
                    // the builder holds "Id nvarchar(2048)", Substring(3) gives "nvarchar(2048)"
                    // and the key gets a collation, while "Id int" gives "int" and none.
                    if (wrapper.IgnoreCase)
                    {
                        // With databaseName Jobs and a case-insensitive text key this yields "Id
                        // nvarchar(2048) COLLATE Latin1_General_CI_AI CONSTRAINT JobsPKeyID
                        // PRIMARY KEY ", the trailing space separating any option that follows.
                        sb.Append(string.Format("{1} CONSTRAINT {0}PKeyID PRIMARY KEY ", databaseName, isTextKey ? " COLLATE Latin1_General_CI_AI" : ""));
                    }
                    else
                    {
                        sb.Append(string.Format("{1} CONSTRAINT {0}PKeyID PRIMARY KEY ", databaseName, isTextKey ? " COLLATE Latin1_General_CS_AS" : ""));
                    }

                    if (wrapper.IgnoreDuplicates)
                    {
                        // AppendLine ends the definition with a line break, which happens only for
                        // a key that ignores duplicates.
                        sb.AppendLine("WITH (IGNORE_DUP_KEY = ON) ");
                    }
                }
                else if (wrapper.IsSecondaryKey)
                {
                    // A secondary key is also declared PRIMARY KEY, under a constraint named
                    // databaseName followed by SKeyID, and always with case- and accent-sensitive
                    // collation.
                    sb.Append(string.Format(" COLLATE Latin1_General_CS_AS CONSTRAINT {0}SKeyID PRIMARY KEY ", databaseName));
                }
                else if (!wrapper.AllowNull)
                {
                    // Reached only for columns that are neither key, since key columns skip this
                    // else-if chain; SQL Server primary key columns are non-nullable anyway.
                    sb.Append(" NOT NULL");
                }
                break;
            case CmtDbType.Sqlite:
                // In SQLite both integer widths become INTEGER and Single and Double keep separate
                // names, FLOAT and DOUBLE, while Guid, Exception, enums, dictionaries and
                // non-binary lists or objects are all TEXT.
                switch (wrapper.PropertyInfo.PropertyType.Name)
                {
                    case "String":
                    case "Exception":
                    case "Guid":
                        sb.Append("TEXT");
                        break;
                    case "Int32":
                    case "Int64":
                        sb.Append("INTEGER");
                        break;
                    case "Boolean":
                        sb.Append("BOOLEAN");
                        break;
                    case "Single":
                        sb.Append("FLOAT");
                        break;
                    case "Double":
                        sb.Append("DOUBLE");
                        break;
                    case "DateTime":
                        sb.Append("DATETIME");
                        break;
                    case "Byte[]":
                        sb.Append("BLOB");
                        break;
                    case "Dictionary`2":
                        sb.Append("TEXT");
                        break;
                    case "List`1":
                        switch (wrapper.PropertyInfo.PropertyType.GetGenericArguments()[0].Name)
                        {
                            case "Boolean":
                            case "Byte[]":
                                sb.Append("BLOB");
                                break;
                            default:
                                sb.Append("TEXT");
                                break;
                        }
                        break;
                    default:
                        if (wrapper.PropertyInfo.PropertyType.IsEnum)
                        {
                            sb.Append("TEXT");
                        }
                        else
                        {
                            if (wrapper.SerializeAsType == SerializeAsType.Binary)
                            {
                                sb.Append("BLOB");
                            }
                            else
                            {
                                sb.Append("TEXT");
                            }
                        }
                        break;
                }
                if (wrapper.IsPrimaryKey)
                {
                    // The constraint name precedes PRIMARY KEY and COLLATE NOCASE follows it, e.g.
                    // "Id TEXT CONSTRAINT JobsPKeyID PRIMARY KEY COLLATE NOCASE".
                    sb.Append(string.Format(" CONSTRAINT {0}PKeyID PRIMARY KEY", databaseName));
                    if (wrapper.IgnoreCase)
                    {
                        sb.Append(" COLLATE NOCASE");
                    }
                }
                else if (wrapper.IsSecondaryKey)
                {
                    sb.Append(string.Format(" CONSTRAINT {0}SKeyID PRIMARY KEY", databaseName));
                }
                else if (!wrapper.AllowNull)
                {
                    // As for SQL Server, only a column that is neither key gets NOT NULL.
                    sb.Append(" NOT NULL");
                }
                break;
        }
        return sb.ToString();
    }
}
