/*
 * Immutable composite key of a name, an id and a configurations value. Equality requires all three
 * to match under their default comparers, and the hash folds all three in order, so the key stays
 * consistent with Equals in dictionaries, sets or grouping. ToString fills a resolved format
 * string with the three parts.
 */
using System;

internal sealed class ProjectConfigurationKey<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 name;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 id;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 configurations;
    [System.Diagnostics.DebuggerHidden]
    public ProjectConfigurationKey(T0 name, T1 id, T2 configurations)
    {
        this.name = name;
        this.id = id;
        this.configurations = configurations;
    }

    public T0 Name
    {
        get
        {
            return name;
        }
    }

    public T1 Id
    {
        get
        {
            return id;
        }
    }

    public T2 Configurations
    {
        get
        {
            return configurations;
        }
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        ProjectConfigurationKey<T0, T1, T2> other = obj as ProjectConfigurationKey<T0, T1, T2>;
        // Comparison stops at the first mismatch in the order name, id, configurations. If T2 is a
        // type without value Equals, such as an array, configurations compare by reference.
        return (object)this == (object)other || other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(name, other.name) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(id, other.id) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(configurations, other.configurations);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // The hash folds as ((seed + h(name)) * m + h(id)) * m + h(configurations).
        return ((1812144973 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(name)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(id)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(configurations);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = StringResolver.ResolveString(-755317923);
        object[] values = new object[3];
        // A null component reaches string.Format as null.
        values[0] = (object)name != null ? name.ToString() : null;
        values[1] = (object)id != null ? id.ToString() : null;
        values[2] = (object)configurations != null ? configurations.ToString() : null;
        return string.Format((System.IFormatProvider)null, format, values);
    }
}
