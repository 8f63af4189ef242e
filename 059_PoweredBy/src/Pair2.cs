/*
 * Generic immutable two-value pair with value equality and hashing; the first value is read
 * through GetFirst() and the second through the Second property.
 */
using System;

internal sealed class Pair2<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 second;
    [System.Diagnostics.DebuggerHidden]
    public Pair2(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 GetFirst()
    {
        return first;
    }

    public T1 Second
    {
        get
        {
            return second;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        Pair2<T0, T1> other = obj as Pair2<T0, T1>;
        // Both components must match under EqualityComparer<T>.Default, which uses IEquatable<T>
        // where the type implements it and Object.Equals otherwise.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Components are mixed in order, so Pair2<int,int> holding (1, 2) and one holding (2, 1)
        // generally hash differently, while each still hashes consistently.
        return (-750648713 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        // The resolved format string receives two arguments, first then second.
        string format = StringResolver.ResolveString(-755318626);
        object[] values = new object[2];
        values[0] = (object)first != null ? first.ToString() : null;
        values[1] = (object)second != null ? second.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
