/*
 * Maps the properties of entity classes to database columns for SQLite and SQL Server.
 * ReadPropertyFlags turns a property's custom attributes into flags for nullability, keys,
 * indexes, long text and serialization; GetDbTypeMapping chooses the parameter type and the CLR
 * type a value is stored as; BuildColumnDefinition writes the text of one column definition from a
 * CmtPropertyInfo. All three choose by the short Name of the property type: List<bool> and
 * List<byte[]> are packed into binary, enums become text, and any other unmatched type falls back
 * to serialized text or binary according to SerializeAsType.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using mireza.Common;

internal sealed class PropertyMetadata
{
    public PropertyMetadata()
    {
    }

    public static void ReadPropertyFlags(PropertyInfo property, out bool allowNull, out bool isPrimaryKey, out bool ignoreDuplicates, out bool caseInsensitive, out bool hasConstraint, out bool isLongText, out bool createIndex, out bool hasMultiColumnIndex, out SerializeAsType serializeAs)
    {
        // The defaults describe a nullable, unkeyed, unindexed column with default serialization;
        // a property with no recognized attributes comes back with exactly these values.
        allowNull = true;
        isPrimaryKey = false;
        ignoreDuplicates = false;
        caseInsensitive = false;
        hasConstraint = false;
        isLongText = false;
        createIndex = false;
        hasMultiColumnIndex = false;
        serializeAs = SerializeAsType.Default;

        // Attributes are read without inheritance, so attributes on an overridden base property
        // are not seen.
        foreach (Attribute attribute in property.GetCustomAttributes(false))
        {
            AllowNullAttribute allowNullAttribute = attribute as AllowNullAttribute;
            // AllowNull(true) changes nothing, since true is already the default; only
            // AllowNull(false) marks the property as non-nullable.
            if (allowNullAttribute != null && !allowNullAttribute.AllowNull)
                allowNull = false;

            ConstraintAttribute constraintAttribute = attribute as ConstraintAttribute;
            if (constraintAttribute != null && constraintAttribute.Constraint)
                hasConstraint = true;

            PrimaryKeyAttribute primaryKeyAttribute = attribute as PrimaryKeyAttribute;
            // A PrimaryKey attribute whose PrimaryKey is false is ignored entirely, including its
            // IgnoreDuplicates and CaseInsensitive values.
            if (primaryKeyAttribute != null && primaryKeyAttribute.PrimaryKey)
            {
                isPrimaryKey = true;
                ignoreDuplicates = primaryKeyAttribute.IgnoreDuplicates;
                caseInsensitive = primaryKeyAttribute.CaseInsensitive;
            }

            LongTextAttribute longTextAttribute = attribute as LongTextAttribute;
            if (longTextAttribute != null && longTextAttribute.LongText)
                isLongText = true;

            CreateIndexAttribute createIndexAttribute = attribute as CreateIndexAttribute;
            if (createIndexAttribute != null && createIndexAttribute.CreateIndex)
                createIndex = true;

            CreateMultiColumnIndexAttribute multiColumnIndexAttribute = attribute as CreateMultiColumnIndexAttribute;
            // Only the presence of a non-blank index name is recorded here; the name itself is not
            // returned.
            if (multiColumnIndexAttribute != null && !string.IsNullOrWhiteSpace(multiColumnIndexAttribute.Name))
                hasMultiColumnIndex = true;

            SerializeAsAttribute serializeAsAttribute = attribute as SerializeAsAttribute;
            // Any SerializeAs attribute overrides the default, and when several are present the
            // last one enumerated wins.
            if (serializeAsAttribute != null)
                serializeAs = serializeAsAttribute.AsType;
        }
    }

    /// <summary>
    /// Which type output matters depends on the database: for SQLite dbType is set and sqlDbType
    /// stays NVarChar, while for SQL Server sqlDbType is set and dbType stays String. valueType is
    /// the CLR type the value is carried as, so Guid is carried as string and Single as double.
    /// </summary>
    public static void GetDbTypeMapping(CmtDbType databaseType, PropertyInfo property, SerializeAsType serializeAs, out bool isTextValue, out bool isPackedList, out Type valueType, out DbType dbType, out SqlDbType sqlDbType, out bool isSerialized)
    {
        isTextValue = false;
        isPackedList = false;
        isSerialized = false;
        dbType = DbType.String;
        valueType = typeof(string);
        sqlDbType = SqlDbType.NVarChar;

        switch (databaseType)
        {
            case CmtDbType.Sqlite:
                // Matching uses the short type Name, so any List<T> hits "List`1", and a nullable
                // such as int? has the Name "Nullable`1", misses every case and ends up
                // serialized.
                switch (property.PropertyType.Name)
                {
                    case "String":
                    case "Guid":
                        isTextValue = true;
                        dbType = DbType.String;
                        valueType = typeof(string);
                        return;
                    case "Int32":
                        dbType = DbType.Int32;
                        valueType = typeof(int);
                        return;
                    case "Int64":
                        dbType = DbType.Int64;
                        valueType = typeof(long);
                        return;
                    case "Boolean":
                        dbType = DbType.Boolean;
                        valueType = typeof(bool);
                        return;
                    case "Double":
                    case "Single":
                        dbType = DbType.Double;
                        valueType = typeof(double);
                        return;
                    case "DateTime":
                        dbType = DbType.DateTime;
                        valueType = typeof(DateTime);
                        return;
                    case "Byte[]":
                        dbType = DbType.Object;
                        valueType = typeof(byte[]);
                        return;
                    // Only List<bool> and List<byte[]> are packed into one binary value; any other
                    // List falls through to the enum check and then to serialization.
                    case "List`1":
                        if (HasPackedElementType(property))
                        {
                            dbType = DbType.Object;
                            valueType = typeof(byte[]);
                            isPackedList = true;
                            return;
                        }
                        break;
                }

                // Enums get a text column with isTextValue set, not an integer column.
                if (property.PropertyType.IsEnum)
                {
                    isTextValue = true;
                    dbType = DbType.String;
                    valueType = typeof(string);
                    return;
                }

                // Every remaining type is serialized, as bytes when SerializeAs is Binary and
                // otherwise as a string; isSerialized is set only on this fallback path.
                if (serializeAs == SerializeAsType.Binary)
                {
                    dbType = DbType.Object;
                    valueType = typeof(byte[]);
                }
                else
                {
                    dbType = DbType.String;
                    valueType = typeof(string);
                }
                isSerialized = true;
                return;

            case CmtDbType.SqlServer:
                // Makes the same decisions as the SQLite branch, expressed as SqlDbType: Boolean
                // maps to Bit, both floating types to Float, and byte arrays and packed lists to
                // VarBinary.
                switch (property.PropertyType.Name)
                {
                    case "String":
                    case "Guid":
                        isTextValue = true;
                        sqlDbType = SqlDbType.NVarChar;
                        valueType = typeof(string);
                        return;
                    case "Int32":
                        sqlDbType = SqlDbType.Int;
                        valueType = typeof(int);
                        return;
                    case "Int64":
                        sqlDbType = SqlDbType.BigInt;
                        valueType = typeof(long);
                        return;
                    case "Boolean":
                        sqlDbType = SqlDbType.Bit;
                        valueType = typeof(bool);
                        return;
                    case "Double":
                    case "Single":
                        sqlDbType = SqlDbType.Float;
                        valueType = typeof(double);
                        return;
                    case "DateTime":
                        sqlDbType = SqlDbType.DateTime;
                        valueType = typeof(DateTime);
                        return;
                    case "Byte[]":
                        sqlDbType = SqlDbType.VarBinary;
                        valueType = typeof(byte[]);
                        return;
                    case "List`1":
                        if (HasPackedElementType(property))
                        {
                            sqlDbType = SqlDbType.VarBinary;
                            valueType = typeof(byte[]);
                            isPackedList = true;
                            return;
                        }
                        break;
                }

                if (property.PropertyType.IsEnum)
                {
                    isTextValue = true;
                    sqlDbType = SqlDbType.NVarChar;
                    valueType = typeof(string);
                    return;
                }

                if (serializeAs == SerializeAsType.Binary)
                {
                    sqlDbType = SqlDbType.VarBinary;
                    valueType = typeof(byte[]);
                }
                else
                {
                    sqlDbType = SqlDbType.NVarChar;
                    valueType = typeof(string);
                }
                isSerialized = true;
                return;

            // Any other database kind throws instead of returning the String and NVarChar
            // defaults.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Produces "Name type" followed by a key constraint or NOT NULL. The checks run in the order
    /// primary key, secondary key, not-null, so a key column never gets an explicit NOT NULL here.
    /// Any other database kind returns only the name and a trailing space.
    /// </summary>
    public static string BuildColumnDefinition(CmtPropertyInfo property, CmtDbType databaseType, string tableName)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(property.PropertyInfo.Name + " ");

        if (databaseType == CmtDbType.SqlServer)
        {
            string columnType = GetSqlServerColumnType(property);
            builder.Append(columnType);

            if (property.IsPrimaryKey)
            {
                // Collation is added only to nvarchar keys: case- and accent-insensitive with
                // IgnoreCase, sensitive otherwise. For example, a string key Id on table Items
                // with IgnoreCase gives "Id nvarchar(2048) COLLATE Latin1_General_CI_AI CONSTRAINT
                // ItemsPKeyID PRIMARY KEY "; an int key gets no COLLATE. The format puts argument
                // {1} before {0}.
                string collate = !columnType.StartsWith("nvarchar") ? "" : property.IgnoreCase ? " COLLATE Latin1_General_CI_AI" : " COLLATE Latin1_General_CS_AS";
                builder.Append(string.Format("{1} CONSTRAINT {0}PKeyID PRIMARY KEY ", tableName, collate));

                // AppendLine ends the column text with a line break in this case only.
                if (property.IgnoreDuplicates)
                    builder.AppendLine("WITH (IGNORE_DUP_KEY = ON) ");
            }
            else if (property.IsSecondaryKey)
            {
                // Secondary keys always get the case-sensitive collation and their own SKeyID
                // constraint name; IgnoreCase and IgnoreDuplicates are not consulted for them.
                builder.Append(string.Format(" COLLATE Latin1_General_CS_AS CONSTRAINT {0}SKeyID PRIMARY KEY ", tableName));
            }
            else if (!property.AllowNull)
            {
                builder.Append(" NOT NULL");
            }
        }
        else if (databaseType == CmtDbType.Sqlite)
        {
            builder.Append(GetSqliteColumnType(property));

            if (property.IsPrimaryKey)
            {
                builder.Append(string.Format(" CONSTRAINT {0}PKeyID PRIMARY KEY", tableName));
                // SQLite places COLLATE NOCASE after PRIMARY KEY, for example "Id TEXT CONSTRAINT
                // ItemsPKeyID PRIMARY KEY COLLATE NOCASE"; IgnoreDuplicates has no effect on
                // SQLite columns.
                if (property.IgnoreCase)
                    builder.Append(" COLLATE NOCASE");
            }
            else if (property.IsSecondaryKey)
            {
                builder.Append(string.Format(" CONSTRAINT {0}SKeyID PRIMARY KEY", tableName));
            }
            else if (!property.AllowNull)
            {
                builder.Append(" NOT NULL");
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Requires a generic type with at least one type argument; every caller reaches it only after
    /// matching "List`1".
    /// </summary>
    private static bool HasPackedElementType(PropertyInfo property)
    {
        string elementTypeName = property.PropertyType.GetGenericArguments()[0].Name;
        return elementTypeName == "Boolean" || elementTypeName == "Byte[]";
    }

    private static string GetSqlServerColumnType(CmtPropertyInfo property)
    {
        switch (property.PropertyInfo.PropertyType.Name)
        {
            case "String":
                // Long strings become nvarchar(max) except on a primary key, which keeps
                // nvarchar(2048) because SQL Server cannot use a max-length column as a key.
                return property.IsLongString && !property.IsPrimaryKey ? "nvarchar(max)" : "nvarchar(2048)";
            case "Int32":
                return "int";
            case "Int64":
                return "bigint";
            case "Boolean":
                return "bit";
            case "Single":
            case "Double":
                return "float";
            case "DateTime":
                return "datetime";
            case "Guid":
                return "nvarchar(255)";
            case "Byte[]":
                return "varbinary(max)";
            case "List`1":
                if (HasPackedElementType(property.PropertyInfo))
                    return "varbinary(max)";
                break;
        }

        // Enums share the default string width; every other unmatched type, nullable value types
        // included, falls back on SerializeAsType.
        if (property.PropertyInfo.PropertyType.IsEnum)
            return "nvarchar(2048)";

        return property.SerializeAsType == SerializeAsType.Binary ? "varbinary(max)" : "nvarchar(max)";
    }

    /// <summary>
    /// The SQLite names differ from the SQL Server ones: both integer widths share INTEGER, and
    /// Single and Double get FLOAT and DOUBLE, although GetDbTypeMapping binds both as Double.
    /// </summary>
    private static string GetSqliteColumnType(CmtPropertyInfo property)
    {
        switch (property.PropertyInfo.PropertyType.Name)
        {
            case "String":
            case "Guid":
                return "TEXT";
            case "Int32":
            case "Int64":
                return "INTEGER";
            case "Boolean":
                return "BOOLEAN";
            case "Single":
                return "FLOAT";
            case "Double":
                return "DOUBLE";
            case "DateTime":
                return "DATETIME";
            case "Byte[]":
                return "BLOB";
            case "List`1":
                if (HasPackedElementType(property.PropertyInfo))
                    return "BLOB";
                break;
        }

        if (property.PropertyInfo.PropertyType.IsEnum)
            return "TEXT";

        return property.SerializeAsType == SerializeAsType.Binary ? "BLOB" : "TEXT";
    }
}
