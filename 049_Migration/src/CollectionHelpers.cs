/*
 * Null-checked emptiness tests and first-element reads for generic lists and arrays. Each method
 * throws ArgumentNullException on null input instead of treating it as empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class CollectionHelpers
{
    internal static bool ListHasItems<T>(List<T> items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }
        return items.Count != 0;
    }
    internal static bool ArrayHasItems<T>(T[] items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }
        return items.Length != 0;
    }
    internal static T ListFirstOrDefault<T>(List<T> items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }
        // An empty list returns default(T), which is null for reference types and zero for
        // numbers, so that result cannot tell an empty list from a stored default.
        if (items.Count > 0)
        {
            return items[0];
        }
        return default(T);
    }
    internal static T ArrayFirstOrDefault<T>(T[] items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }
        if (items.Length != 0)
        {
            return items[0];
        }
        return default(T);
    }
}
