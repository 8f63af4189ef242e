/*
 * Immutable pair of a filter and its states with value equality: both components must match under
 * their default comparers, and the hash mixes them in order. It is usable as a hashed key or for
 * deduplication, and ToString renders both parts through a resolved format string.
 */
using System;
using System.Collections.Generic;

internal sealed class FilterStatePair2<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 filterValue;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 statesValue;
    [System.Diagnostics.DebuggerHidden]
    public FilterStatePair2(T0 filter, T1 states)
    {
        filterValue = filter;
        statesValue = states;
    }

    public T0 filter
    {
        get
        {
            return filterValue;
        }
    }

    public T1 states
    {
        get
        {
            return statesValue;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        FilterStatePair2<T0, T1> other = obj as FilterStatePair2<T0, T1>;
        // If T1 is a collection that does not override Equals, such as List<T>, states compare by
        // reference, so pairs holding lists with equal contents differ.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(filterValue, other.filterValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(statesValue, other.statesValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // The hash is (seed + h(filter)) * m + h(states) for the fixed multiplier m.
        return (766563404 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(filterValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(statesValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755317121);
        object[] values = new object[2];
        values[0] = (object)filterValue != null ? filterValue.ToString() : null;
        values[1] = (object)statesValue != null ? statesValue.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
