/*
 * Attribute carrying one AllowNull flag, true by default; ReadPropertyAttributes reads a false
 * flag as allowNull false.
 */
namespace mireza.Common;

using System;

public class AllowNullAttribute : Attribute
{
    private bool _AllowNull;

    public AllowNullAttribute()
    {
        this.AllowNull = true;
    }

    public AllowNullAttribute(bool allowNull)
    {
        this.AllowNull = allowNull;
    }

    public bool AllowNull
    {
        get { return this._AllowNull; }
        set { this._AllowNull = value; }
    }
}
