/*
 * Extension helpers for lists: a null-or-empty test, appending a sequence item by item, and
 * copying a non-generic IList into a List<T>.
 */
using System.Collections;
using System.Collections.Generic;

namespace mireza.Common
{
    public static class ListExtentions
    {
        public static bool IsNullOrEmpty<T>(this List<T> list)
        {
            return (list == null) || (list.Count == 0);
        }

        public static void AddAll<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                list.Add(item);
            }
        }

        public static List<T> ToList<T>(this IList list)
        {
            List<T> nList = new List<T>();

            // Each element is cast to T, so an element of another type throws
            // InvalidCastException.
            foreach (T listItem in list)
            {
                nList.Add(listItem);
            }

            return nList;
        }
    }
}
