/*
 * Dictionary whose indexer returns default(K) for a missing key instead of throwing, when used
 * through this type.
 */
using System.Collections.Generic;

namespace mireza.Common
{
    public class SafeDictionary<T, K> : Dictionary<T, K>
    {
        public K this[T key]
        {
            get { return ContainsKey(key) ? base[key] : default(K); }
            set { base[key] = value; }
        }
    }
}
