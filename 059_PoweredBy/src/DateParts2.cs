/*
 * Immutable three-part value of year, month and day, compared and hashed by all three components
 * so instances can key dictionaries or be deduplicated. Equals checks the parts in order and stops
 * at the first mismatch, and ToString fills a resolved format string with the three parts.
 */
using System;

internal sealed class DateParts2<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 year;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 month;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 day;
    [System.Diagnostics.DebuggerHidden]
    public DateParts2(T0 year, T1 month, T2 day)
    {
        this.year = year;
        this.month = month;
        this.day = day;
    }

    public T0 Year
    {
        get
        {
            return year;
        }
    }

    public T1 Month
    {
        get
        {
            return month;
        }
    }

    public T2 Day
    {
        get
        {
            return day;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        DateParts2<T0, T1, T2> other = obj as DateParts2<T0, T1, T2>;
        // Instances with different type arguments never compare equal: DateParts2<int,int,int> and
        // DateParts2<int,int,long> both holding 1, 2, 3 fail the cast.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(year, other.year) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(month, other.month) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(day, other.day);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // The hash is ((seed + h(year)) * m + h(month)) * m + h(day) with one fixed multiplier m,
        // so swapping month and day usually changes it.
        return ((847518275 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(year)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(month)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(day);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755318351);
        object[] values = new object[3];
        // Null parts become null arguments, shown as empty text.
        values[0] = (object)year != null ? year.ToString() : null;
        values[1] = (object)month != null ? month.ToString() : null;
        values[2] = (object)day != null ? day.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
