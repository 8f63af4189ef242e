/*
 * Returns a list's first element, or the element type's default when the list is empty; a null
 * list throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
namespace mireza.Migration.Notes;

internal static class ListHelpers
{
    internal static T FirstItemOrDefault<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }
        if (list.Count > 0)
        {
            return list[0];
        }
        return default(T);
    }
}
