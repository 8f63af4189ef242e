using System.Collections.Generic;
using System.Linq;

namespace mireza.Common
{
    /// <summary>
    /// Null-and-empty checks for collections. Added by the exchange helper (the common area has no
    /// helper any more) for 026 MailRulesBuilder and MailDelegateExporter; written from those callers.
    /// </summary>
    public static class CollectionGuards
    {
        /// <summary>True when the list is not null and has at least one item.</summary>
        public static bool ListHasItems<T>(IEnumerable<T> list)
        {
            return list != null && list.Any();
        }

        /// <summary>True when the array is not null and has at least one element.</summary>
        public static bool ArrayHasItems<T>(T[] array)
        {
            return array != null && array.Length > 0;
        }
    }
}
