/*
 * Immutable id-and-filter pair that equals another pair of the same closed type only when both the
 * id and the filter are equal under their default comparers. It has a matching order-sensitive
 * hash and a formatted ToString.
 */
using System;

internal sealed class IdFilterPair<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 idValue;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 filterValue;
    [System.Diagnostics.DebuggerHidden]
    public IdFilterPair(T0 id, T1 filter)
    {
        idValue = id;
        filterValue = filter;
    }

    public T0 Id
    {
        get
        {
            return idValue;
        }
    }

    public T1 filter
    {
        get
        {
            return filterValue;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        IdFilterPair<T0, T1> other = obj as IdFilterPair<T0, T1>;
        // Reference identity short-circuits, and a null obj fails the cast and returns false.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(idValue, other.idValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(filterValue, other.filterValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Equal pairs give equal hashes; a component whose own hash changes while the pair sits in
        // a dictionary makes the pair unfindable.
        return (-55188523 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(idValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(filterValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755317747);
        object[] values = new object[2];
        // Each part is stringified before formatting, and nulls pass through as empty text.
        values[0] = (object)idValue != null ? idValue.ToString() : null;
        values[1] = (object)filterValue != null ? filterValue.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
