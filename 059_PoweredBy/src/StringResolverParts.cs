using System;

// Parts that StringResolver and its Sequences (StringResolver.cs) name but that the first commit lacks. They
// only let the given code compile: the enumerator interfaces have the members its state machines
// implement, and the build fingerprint of the original assembly is not known here, so
// ComputeFingerprint gives none (0) and no hidden string is decoded by it.

internal interface IRunnable
{
    void Run();
}

internal interface IEnumeratorBase
{
    bool MoveNext();

    void Reset();

    object CurrentObject();
}

internal interface IEnumeratorState<T> : IEnumeratorBase, IRunnable
{
    new T CurrentObject();
}

internal interface IItemSource
{
    IEnumeratorBase GetSource();
}

internal interface ICollectionSource<T> : IItemSource
{
    IEnumeratorState<T> GetEnumerator();
}

[Flags]
internal enum DecodeOptions
{
    None = 0
}

internal static class AssemblyFingerprint
{
    /// <summary>The original build's fingerprint is not part of this tree: none (0).</summary>
    internal static long ComputeFingerprint() => 0L;
}

/// <summary>Route values (controller, action) with value equality, as RouteTriple without the id.</summary>
internal sealed class RouteTarget<T0, T1>
{
    public RouteTarget(T0 controller, T1 action)
    {
        this.controller = controller;
        this.action = action;
    }

    public T0 controller { get; }

    public T1 action { get; }

    public override bool Equals(object obj) => obj is RouteTarget<T0, T1> other
        && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(controller, other.controller)
        && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(action, other.action);

    public override int GetHashCode() => (controller?.GetHashCode() ?? 0) * 31 + (action?.GetHashCode() ?? 0);

    public override string ToString() => "{ controller = " + controller + ", action = " + action + " }";
}
