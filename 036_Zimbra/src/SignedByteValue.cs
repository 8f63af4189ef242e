/*
 * Wraps an sbyte as the kind-17 member of the ValueBase family. SetBoxedValue narrows boxed
 * numeric primitives of other types with explicit casts and sends anything else through
 * Convert.ToSByte. CopyFrom does the same for other ValueBase kinds, chosen by their kind number.
 * Clone and CopyFrom carry the flags along with the value.
 */
using System;

internal sealed class SignedByteValue : ValueBase
{
    private sbyte _value;
    /// <summary>
    /// Kind 17 is the code that CopyFrom matches to read another SignedByteValue directly.
    /// </summary>
    public SignedByteValue()
        : base(17)
    {}
    public sbyte GetValue()
    {
        return _value;
    }
    public void SetValue(sbyte value)
    {
        _value = value;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override object GetBoxedValue()
    {
        return GetValue();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override void SetBoxedValue(object value)
    {
        // Each boxed value must be unboxed as its exact type before narrowing, since unboxing a
        // boxed int straight to sbyte throws InvalidCastException. These casts skip the range
        // check that Convert applies.
        if (value is byte)
        {
            SetValue((sbyte)(byte)value);
            return;
        }
        if (value is short)
        {
            SetValue((sbyte)(short)value);
            return;
        }
        if (value is int)
        {
            SetValue((sbyte)(int)value);
            return;
        }
        if (value is long)
        {
            SetValue((sbyte)(long)value);
            return;
        }
        if (value is ushort)
        {
            SetValue((sbyte)(ushort)value);
            return;
        }
        if (value is uint)
        {
            SetValue((sbyte)(uint)value);
            return;
        }
        if (value is ulong)
        {
            SetValue((sbyte)(ulong)value);
            return;
        }
        if (value is float)
        {
            SetValue((sbyte)(float)value);
            return;
        }
        if (value is double)
        {
            SetValue((sbyte)(double)value);
            return;
        }
        // Everything else lands here, including a boxed sbyte, strings and decimals.
        // Convert.ToSByte throws on out-of-range numbers or unparsable text and returns 0 for
        // null.
        SetValue(System.Convert.ToSByte(value));
    }
    public override ValueBase Clone()
    {
        SignedByteValue copy = new SignedByteValue();
        copy.SetValue(_value);
        copy.SetFlags(GetFlags());
        return copy;
    }
    public override ValueBase CopyFrom(ValueBase other)
    {
        // Flags are copied before the value, so they change even when an unknown kind then throws.
        SetFlags(other.GetFlags());
        switch (other.GetKind())
        {
            // Kinds 15, 19 and 7 go through Convert.ToSByte, which throws OverflowException when
            // the value does not fit; the other kinds use plain casts.
            case 15:
                SetValue(System.Convert.ToSByte(((NumericValueS)other).GetValue()));
                break;
            case 17:
                SetValue(((SignedByteValue)other).GetValue());
                break;
            case 19:
                SetValue(System.Convert.ToSByte((object)((NumericValueCb)other).GetValue()));
                break;
            case 12:
                SetValue((sbyte)((NumericValueCr)other).GetValue());
                break;
            case 26:
                SetValue((sbyte)((NumericValueBm)other).GetValue());
                break;
            case 1:
                SetValue((sbyte)((NumericValueBp)other).GetValue());
                break;
            case 16:
                SetValue((sbyte)((NumericValueCv)other).GetValue());
                break;
            case 3:
                SetValue((sbyte)((NumericValueAj)other).GetValue());
                break;
            case 13:
                SetValue((sbyte)((NumericValueA)other).GetValue());
                break;
            case 14:
                SetValue((sbyte)((NumericValueBx)other).GetValue());
                break;
            case 7:
                SetValue(System.Convert.ToSByte(((NumericValueN)other).GetValue()));
                break;
            case 0:
                // The pointer value is narrowed to int first and then to sbyte.
                SetValue((sbyte)(int)((PointerValue)other).GetValue());
                break;
            case 22:
                SetValue((sbyte)((NumericValueAe)other).GetValue());
                break;
            case 8:
                SetValue((sbyte)((NumericValueL)other).GetValue());
                break;
            default:
                // Any kind not listed here is rejected.
                throw new System.ArgumentOutOfRangeException();
        }
        return this;
    }
}
