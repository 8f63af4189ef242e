/*
 * Immutable holder for one data section name that compares, hashes and prints by that value alone,
 * so two holders built from equal names are interchangeable as keys.
 */
using System;

internal sealed class DataSectionHolder<T0>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 dataSectionName;
    [System.Diagnostics.DebuggerHidden]
    public DataSectionHolder(T0 dataSectionName)
    {
        this.dataSectionName = dataSectionName;
    }

    public T0 data_section_name
    {
        get
        {
            return dataSectionName;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        DataSectionHolder<T0> other = obj as DataSectionHolder<T0>;
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(dataSectionName, other.dataSectionName);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // A null name hashes to 0 under the default comparer, leaving the constant alone, and
        // equal names give equal hashes.
        return 531253288 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(dataSectionName);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755317649);
        object[] values = new object[1];
        // A null name is passed as a null argument, which string.Format renders as empty text.
        values[0] = (object)dataSectionName != null ? dataSectionName.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
