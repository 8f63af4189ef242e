// Stand-in for AjaxMin (Microsoft.Ajax.Utilities): the collection extension methods the callers use.
using System;
using System.Collections.Generic;

namespace Microsoft.Ajax.Utilities
{
    public static class CollectionExtensions
    {
        /// <summary>Adds every item of this sequence to the target collection.</summary>
        public static void CopyItemsTo<T>(this IEnumerable<T> fromCollection, ICollection<T> toCollection)
        {
            if (toCollection == null) throw new ArgumentNullException(nameof(toCollection));
            if (fromCollection == null) return;
            foreach (var item in fromCollection) toCollection.Add(item);
        }

        /// <summary>The items in order, keeping the first of each key.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item))) yield return item;
            }
        }
    }
}
