/*
 * A set of unique values stored as the keys of a HybridDictionary, each mapped to one shared
 * placeholder object so that only the keys carry meaning; the constructor flag makes string keys
 * compare without regard to case.
 */
using System.Collections;
using System.Collections.Specialized;

namespace mireza.Common
{
    public class HybridSet<T>
    {
        private HybridDictionary _table;

        public HybridSet(bool caseInsensitive)
        {
            _table = new HybridDictionary(caseInsensitive);
        }

        private static readonly object Marker = new object();

        public ICollection Keys => _table.Keys;


        /// <summary>
        /// Returns false and leaves the set unchanged when the value is already present.
        /// </summary>
        public bool Add(T obj)
        {
            if (_table.Contains(obj))
            {
                return false;
            }

            _table.Add(obj, Marker);
            return true;
        }

        public bool Contains(T obj)
        {
            return _table.Contains(obj);
        }

        public void Clear()
        {
            _table.Clear();
        }

        public void Remove(T obj)
        {
            if (_table.Contains(obj))
            {
                _table.Remove(obj);
            }
        }

        /// <summary>
        /// Yields DictionaryEntry items rather than T values; read Keys to get the values
        /// themselves.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _table.GetEnumerator();
        }
    }
}
