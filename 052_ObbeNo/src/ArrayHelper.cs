/*
 * Reports whether an array has any elements, and rejects a null array outright.
 */
using System;

internal static class ArrayHelper
{
    internal static bool HasElements<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException(nameof(array));
        }

        return array.Length != 0;
    }
}
