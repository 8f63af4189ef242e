/*
 * Holds everything known about one mapped property: its reflection info, the flags
 * ReadPropertyAttributes derives from its attributes, and the type results of MapDbTypes. Each
 * flag has a namesake among those methods' out parameters. BuildColumnSql reads the PropertyInfo,
 * the key, case, duplicate, long-text, nullability and SerializeAs settings to write the column
 * definition, so those must be filled before it is called.
 */
namespace mireza.Common;

using System;
using System.Data;
using System.Reflection;

public class CmtPropertyInfo
{
    /// <summary>
    /// Must be set before BuildColumnSql runs: its Name becomes the column name and its
    /// PropertyType picks the column type.
    /// </summary>
    private System.Reflection.PropertyInfo _PropertyInfo;
    private System.Type _ResolvedType;
    private SerializeAsType _SerializeAsType;
    private bool _IsPrimaryKey;
    private bool _IsSecondaryKey;
    private bool _IsDbString;
    private bool _IsByteList;
    private bool _IsObject;
    /// <summary>
    /// Starts true, matching the default ReadPropertyAttributes gives, so a property counts as
    /// nullable until told otherwise.
    /// </summary>
    private bool _AllowNull = true;
    private bool _IgnoreDuplicates;
    private bool _IgnoreCase;
    private bool _IsLongString;
    private bool _HasIndex;
    private bool _HasMultiColumnIndex;
    /// <summary>
    /// SqliteType and SqlType hold their enum's zero value until set.
    /// </summary>
    private DbType _SqliteType;
    private SqlDbType _SqlType;

    public CmtPropertyInfo()
    {
    }
    public PropertyInfo PropertyInfo
    {
        get { return this._PropertyInfo; }
        set { this._PropertyInfo = value; }
    }

    public Type ResolvedType
    {
        get { return this._ResolvedType; }
        set { this._ResolvedType = value; }
    }

    public SerializeAsType SerializeAsType
    {
        get { return this._SerializeAsType; }
        set { this._SerializeAsType = value; }
    }

    public bool IsPrimaryKey
    {
        get { return this._IsPrimaryKey; }
        set { this._IsPrimaryKey = value; }
    }

    public bool IsSecondaryKey
    {
        get { return this._IsSecondaryKey; }
        set { this._IsSecondaryKey = value; }
    }

    public bool IsDbString
    {
        get { return this._IsDbString; }
        set { this._IsDbString = value; }
    }

    public bool IsByteList
    {
        get { return this._IsByteList; }
        set { this._IsByteList = value; }
    }

    public bool IsObject
    {
        get { return this._IsObject; }
        set { this._IsObject = value; }
    }

    public bool AllowNull
    {
        get { return this._AllowNull; }
        set { this._AllowNull = value; }
    }

    public bool IgnoreDuplicates
    {
        get { return this._IgnoreDuplicates; }
        set { this._IgnoreDuplicates = value; }
    }

    public bool IgnoreCase
    {
        get { return this._IgnoreCase; }
        set { this._IgnoreCase = value; }
    }

    public bool IsLongString
    {
        get { return this._IsLongString; }
        set { this._IsLongString = value; }
    }

    public bool HasIndex
    {
        get { return this._HasIndex; }
        set { this._HasIndex = value; }
    }

    public bool HasMultiColumnIndex
    {
        get { return this._HasMultiColumnIndex; }
        set { this._HasMultiColumnIndex = value; }
    }

    public DbType SqliteType
    {
        get { return this._SqliteType; }
        set { this._SqliteType = value; }
    }

    public SqlDbType SqlType
    {
        get { return this._SqlType; }
        set { this._SqlType = value; }
    }
}
