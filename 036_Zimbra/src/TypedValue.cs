/*
 * Abstract value that carries a settable runtime Type, with subclasses supplying read, write and
 * comparison; boxed access stays unsupported through its base.
 */
using System;

internal abstract class TypedValue : UnsupportedValue
{
    private Type _valueType;
    public TypedValue(int kind)
        : base(kind)
    {}
    public Type GetValueType()
    {
        return _valueType;
    }
    public void SetValueType(Type valueType)
    {
        _valueType = valueType;
    }
    public abstract object ReadValue();
    public abstract void WriteValue(object value);
    public abstract bool IsSameAs(TypedValue other);
}
