using System;
using System.Collections;
using System.Collections.Specialized;

namespace mireza.Common
{
    /// <summary>
    /// Implements a wrapper around the HybridDictionary to provide set semantics over
    /// the dictionary.
    /// 
    /// HybridDictionary provides case-insensitive collections and optimzes performance
    /// based on the size of the collection. For small sets a ListDictionary is used,
    /// which is optimized for small size collections 10 or less, whereas with larger
    /// sets a Hashtable is used.
    /// </summary>
    public class HybridSet<T>
    {
        /// <summary>
        /// One shared marker object serves as the value for every key; only keys matter.
        /// </summary>
        private static readonly object _defaultValue = new object();

        private HybridDictionary _hibridSet;

        /// <summary>
        /// Initializes to create the Set.
        /// </summary>
        /// <param name="caseInsensitive">
        /// If true the dictionary object is assumed to be case-insensitive.
        /// </param>
        public HybridSet(bool caseInsensitive)
        {
            // The case-insensitive option only affects string keys.
            _hibridSet = new HybridDictionary(caseInsensitive);
        }


        public ICollection Keys => _hibridSet.Keys;

        /// <summary>
        /// Adds a new object to the collection. Adds the actual object to the KEY
        /// of the parentKeys collection.
        /// </summary>
        /// <param name="obj">Value to add to the collection.</param>
        public bool Add(T obj)
        {
            // Duplicates are ignored and reported as false instead of throwing as
            // HybridDictionary.Add would.
            if (_hibridSet.Contains(obj)) return false;

            _hibridSet.Add(obj, _defaultValue);
            return true;
        }

        public bool Contains(T obj)
        {
            return _hibridSet.Contains(obj);
        }

        public void Clear()
        {
            _hibridSet.Clear();
        }

        public void Remove(T obj)
        {
            if (_hibridSet.Contains(obj)) _hibridSet.Remove(obj);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates DictionaryEntry items, not T; use Keys to get the members.
            return _hibridSet.GetEnumerator();
        }
    }
}
