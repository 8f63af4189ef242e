/*
 * Immutable one-value wrapper with value semantics, usable as a dictionary or set key. Equals and
 * GetHashCode both defer to EqualityComparer<T0>.Default on the wrapped controller, and ToString
 * fills a resolved format string with it.
 */
using System;

internal sealed class ControllerKey<T0>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 controllerValue;
    [System.Diagnostics.DebuggerHidden]
    public ControllerKey(T0 controller)
    {
        controllerValue = controller;
    }

    public T0 controller
    {
        get
        {
            return controllerValue;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        ControllerKey<T0> other = obj as ControllerKey<T0>;
        // A different closed type fails the cast and compares unequal even for the same value, as
        // with ControllerKey<object> against ControllerKey<string>.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(controllerValue, other.controllerValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return -1914808656 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(controllerValue);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755317526);
        object[] values = new object[1];
        values[0] = (object)controllerValue != null ? controllerValue.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
