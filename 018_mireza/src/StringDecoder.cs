internal static partial class StringDecoder
{
    /// <summary>
    /// Shared cache of strings keyed by id, and also the lock object for GetString. The argument 7
    /// is doubled to 14, so the table starts with 16 slots.
    /// </summary>
    private static readonly StringTable Cache = new StringTable(7);

    internal static string GetString(int id)
    {
        // StringTable has no locking of its own, and Insert can swap in a new array during Grow.
        // The lock keeps each lookup, and any decode after a miss, from running alongside another
        // thread's.
        lock (Cache)
        {
            // Find returns null when the id is not cached, which sends control on to DecodeString.
            string value = Cache.Find(id);
            if (value != null)
            {
                return value;
            }
            return DecodeString(id, true);
        }
    }

    /// <summary>
    /// Open-addressing hash table with linear probing. The length is always a power of two, so key
    /// &amp; (length - 1) gives the home slot, even for negative keys. A null Value marks an empty
    /// slot.
    /// </summary>
    internal sealed class StringTable
    {
        private StringEntry[] _entries;
        private int _count;

        public StringTable()
        {
            _entries = new StringEntry[16];
        }

        /// <summary>
        /// Picks the smallest power of two at or above twice capacity, with a minimum of 16. For
        /// example, 7 becomes 14 and gives 16, while 20 becomes 40 and gives 64. If doubling
        /// overflows to a negative value, the size falls back to 16.
        /// </summary>
        public StringTable(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            while (size < capacity && size > 0)
            {
                size <<= 1;
            }
            if (size < 0)
            {
                size = 16;
            }
            _entries = new StringEntry[size];
        }

        public int GetCount()
        {
            return _count;
        }

        /// <summary>
        /// Rehashes every occupied slot into an array twice as long and recounts the entries. If
        /// the doubled length overflows, the table is left unchanged.
        /// </summary>
        private void Grow()
        {
            StringEntry[] oldEntries = _entries;
            int oldLength = oldEntries.Length;
            int newLength = oldLength * 2;
            if (newLength <= 0)
            {
                return;
            }
            StringEntry[] newEntries = new StringEntry[newLength];
            int count = 0;
            for (int i = 0; i < oldLength; i++)
            {
                string value = oldEntries[i].Value;
                if (value == null)
                {
                    continue;
                }
                int key = oldEntries[i].Key;
                int index = key & (newLength - 1);
                while (true)
                {
                    if (newEntries[index].Value == null)
                    {
                        newEntries[index].Value = value;
                        newEntries[index].Key = key;
                        count++;
                        break;
                    }
                    index++;
                    if (index >= newLength)
                    {
                        index = 0;
                    }
                }
            }
            _entries = newEntries;
            _count = count;
        }

        /// <summary>
        /// Probes from the home slot until it finds a matching key or an empty slot. Insert keeps
        /// the table at most half full, so an empty slot always ends the loop.
        /// </summary>
        public string Find(int key)
        {
            StringEntry[] entries = _entries;
            int length = entries.Length;
            int index = key & (length - 1);
            while (true)
            {
                if (entries[index].Key == key)
                {
                    return entries[index].Value;
                }
                // Entries are never removed, so an empty slot proves the key is absent.
                if (entries[index].Value == null)
                {
                    return null;
                }
                index++;
                if (index >= length)
                {
                    index = 0;
                }
            }
        }

        /// <summary>
        /// Overwrites the value of an existing key, or claims the first empty slot on the probe
        /// path. With 16 slots the limit is 8, so the 9th new key triggers Grow.
        /// </summary>
        public void Insert(int key, string value)
        {
            StringEntry[] entries = _entries;
            int length = entries.Length;
            int limit = length >> 1;
            int index = key & (length - 1);
            while (true)
            {
                bool isEmpty = entries[index].Value == null;
                if (entries[index].Key == key | isEmpty)
                {
                    entries[index].Value = value;
                    // Replacing the value of an existing key leaves the count unchanged.
                    if (isEmpty)
                    {
                        entries[index].Key = key;
                        _count++;
                        if (_count > limit)
                        {
                            Grow();
                        }
                    }
                    return;
                }
                index++;
                if (index >= length)
                {
                    index = 0;
                }
            }
        }

        internal struct StringEntry
        {
            public int Key;
            public string Value;
        }
    }
}
