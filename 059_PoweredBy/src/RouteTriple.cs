/*
 * Immutable controller, action and id triple with value equality, letting route-like combinations
 * serve as dictionary or set keys. All three components take part in Equals and GetHashCode, each
 * through EqualityComparer<T>.Default, and ToString formats them with a resolved format string in
 * controller, action, id order.
 */
using System;

internal sealed class RouteTriple<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 controllerValue;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 actionValue;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 idValue;
    [System.Diagnostics.DebuggerHidden]
    public RouteTriple(T0 controller, T1 action, T2 id)
    {
        controllerValue = controller;
        actionValue = action;
        idValue = id;
    }

    public T0 controller
    {
        get
        {
            return controllerValue;
        }
    }

    public T1 action
    {
        get
        {
            return actionValue;
        }
    }

    public T2 Id
    {
        get
        {
            return idValue;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        RouteTriple<T0, T1, T2> other = obj as RouteTriple<T0, T1, T2>;
        // Triples are equal only for the same closed generic type with all three parts equal: two
        // triples of (Home, Index, 5) match, while (Home, Index, 6) differs at the last part.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(controllerValue, other.controllerValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(actionValue, other.actionValue) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(idValue, other.idValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Each part's hash is added and then multiplied by the fixed multiplier, so a null part
        // contributes 0 but still shifts the result through the multiplication.
        return ((641863473 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(controllerValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(actionValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(idValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755318082);
        object[] values = new object[3];
        // Nulls become null arguments, printed as empty text.
        values[0] = (object)controllerValue != null ? controllerValue.ToString() : null;
        values[1] = (object)actionValue != null ? actionValue.ToString() : null;
        values[2] = (object)idValue != null ? idValue.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
