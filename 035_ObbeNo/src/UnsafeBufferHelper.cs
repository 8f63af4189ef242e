#if NET8_0_OR_GREATER
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Provides type-safe manipulation of arbitrary value types through byte buffers.
/// </summary>
internal sealed class UnsafeBufferHelper
{
    /// <summary>
    /// Creates a new read-only span over a portion of a variable of type <typeparamref name="TBuffer"/>.
    /// </summary>
    /// <typeparam name="TBuffer">The type of the variable containing the target data.</typeparam>
    /// <typeparam name="TElement">The element type to cast the buffer as.</typeparam>
    /// <param name="buffer">The buffer.</param>
    /// <param name="length">The number of <typeparamref name="TElement"/> items to include in the span.</param>
    internal static ReadOnlySpan<TElement> CreateReadOnlySpanFrom<TBuffer, TElement>(
        in TBuffer buffer,
        int length)
        where TBuffer : struct
    {
        return MemoryMarshal.CreateReadOnlySpan(in Unsafe.As<TBuffer, TElement>(ref Unsafe.AsRef(in buffer)), length);
    }

    /// <summary>
    /// Returns a reference to the <typeparamref name="TElement"/> that is indexes elements from the base reference.
    /// </summary>
    /// <param name="buffer">The buffer to reinterpret.</param>
    /// <param name="index">The number of elements to add to the base reference.</param>
    /// <typeparam name="TBuffer">The type to reinterpret the base reference as.</typeparam>
    /// <typeparam name="TElement">The type of the reference to return.</typeparam>
    internal static ref TElement RefElementAt<TBuffer, TElement>(
        ref TBuffer buffer,
        int index)
        where TBuffer : struct
    {
        return ref Unsafe.Add(ref Unsafe.As<TBuffer, TElement>(ref buffer), index);
    }
}
#endif
