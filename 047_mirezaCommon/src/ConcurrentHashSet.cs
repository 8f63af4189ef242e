using System.Collections;
using System.Collections.Concurrent;

namespace mireza.Common
{
    /// <summary>
    /// A set that many threads may add to, test and remove from at once. Enumeration works on a
    /// moment's view and never throws for changes made meanwhile.
    /// </summary>
    public class ConcurrentHashSet<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items;

        public ConcurrentHashSet()
        {
            _items = new ConcurrentDictionary<T, byte>();
        }

        public ConcurrentHashSet(IEqualityComparer<T> comparer)
        {
            _items = new ConcurrentDictionary<T, byte>(comparer ?? EqualityComparer<T>.Default);
        }

        public ConcurrentHashSet(IEnumerable<T> items, IEqualityComparer<T> comparer = null) : this(comparer)
        {
            AddRange(items);
        }

        public int Count => _items.Count;

        public bool IsEmpty => _items.IsEmpty;

        bool ICollection<T>.IsReadOnly => false;

        /// <summary>
        /// False when the item was already in the set.
        /// </summary>
        public bool Add(T item) => _items.TryAdd(item, 0);

        public bool TryAdd(T item) => _items.TryAdd(item, 0);

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                _items.TryAdd(item, 0);
            }
        }

        void ICollection<T>.Add(T item) => _items.TryAdd(item, 0);

        public bool Contains(T item) => _items.ContainsKey(item);

        public bool Remove(T item) => _items.TryRemove(item, out _);

        public bool TryRemove(T item) => _items.TryRemove(item, out _);

        public void Clear() => _items.Clear();

        public void CopyTo(T[] array, int arrayIndex) => _items.Keys.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
