/*
 * Small internal helpers: one appends the tail of a string, and two test a list or an array for
 * elements, throwing on null instead of treating it as empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class CollectionHelpers
{
    /// <summary>
    /// startIndex must lie from 0 to value.Length; "abcdef" from 2 appends "cdef".
    /// </summary>
    internal static StringBuilder AppendSubstring(StringBuilder builder, string value, int startIndex)
    {
        return builder.Append(value, startIndex, value.Length - startIndex);
    }

    internal static bool HasListElements<T>(List<T> list)
    {
        if (list == null)
            throw new ArgumentNullException();

        return list.Count != 0;
    }

    internal static bool HasArrayElements<T>(T[] array)
    {
        if (array == null)
            throw new ArgumentNullException();

        return array.Length != 0;
    }
}
