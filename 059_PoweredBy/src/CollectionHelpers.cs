/*
 * Null-checked helpers for emptiness and first-element access on lists and arrays; a null argument
 * throws ArgumentNullException instead of being treated as empty.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
    internal static bool HasElements<T>(System.Collections.Generic.List<T> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException();
        }

        return !(list.Count == 0);
    }

    internal static T FirstOrDefaultItem<T>(System.Collections.Generic.List<T> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException();
        }

        if (list.Count > 0)
        {
            return list[0];
        }

        // An empty list yields default(T), which is null for reference types and 0 for int, so it
        // cannot be told apart from a stored default first item.
        return default(T);
    }

    internal static T FirstOrDefaultArrayItem<T>(T[] array)
    {
        if (array == null)
        {
            throw new System.ArgumentNullException();
        }

        if (array.Length != 0)
        {
            return array[0];
        }

        return default(T);
    }
}
