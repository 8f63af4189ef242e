/*
 * Implements a string-keyed dictionary whose entries live in a per-instance store reached through
 * IDbAccess, with an optional in-memory write buffer in front of it. Add fills the buffer until it
 * holds CacheSize entries, then FlushToDb bulk-inserts the whole buffer and empties it; with
 * buffering off, each Add saves one record directly. Reads check the buffer first under the shared
 * lock and fall back to the store, so a buffered value hides a stored copy of the same key. Each
 * value is wrapped in InternalBinaryValue, or its case-insensitive derived type, tagged with a
 * hashed owner id. Disposing deletes the backing file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class SqliteBackedDictionary<TValue> : IDictionary<string, TValue>, IDisposable
        where TValue : new()
    {
        public TValue this[string key]
        {
            get { return this.getIndexer(key); }
            // Assigning goes through Add, which replaces any buffered value for the key; neither
            // path checks for an existing key.
            set { this.Add(key, value); }
        }

        private TValue getIndexer(string i)
        {
            // Lookup falls through buffer then store; only a miss in both throws.
            if (this.TryGetValue(i, out var item)) return item;
            throw new KeyNotFoundException();
        }

        public ICollection<string> Keys
        {
            get
            {
                // Collects the union of stored ids and buffered keys; the set collapses a key that
                // sits in both, which happens when a key is re-added after its first value was
                // flushed.
                var ret = new HashSet<string>();
                foreach (var x in this.dbCache.GetAllEntries()
                    .Select(i => i.Id))
                {
                    ret.Add(x);
                }

                if (this.cacheEnabled)
                    lock (this.locker)
                    {
                        foreach (var i in this.cache.Keys)
                            ret.Add(i);
                    }

                return ret;
            }
        }

        /// <summary>
        /// Materialises the lazy sequence into a new list, so the result is a snapshot that later
        /// writes do not change.
        /// </summary>
        public ICollection<TValue> Values => new List<TValue>(this.ValuesEnumerable);

        public IEnumerable<TValue> ValuesEnumerable
        {
            get
            {
                // Buffered values are yielded first, while the lock is held.
                if (this.cacheEnabled)
                {
                    lock (this.locker)
                    {
                        foreach (var kvp in this.cache)
                        {
                            yield return kvp.Value;
                        }
                    }
                }

                IEnumerable<InternalBinaryValue> list;
                if (!this.CaseInsensitive)
                {
                    list = this.dbCache.GetObjectsDeferred<InternalBinaryValue>();
                }
                else
                {
                    list = this.dbCache.GetObjectsDeferred<InternalBinaryValueCaseInsensitive>();
                }

                foreach (var i in list)
                {
                    // A stored record whose key is also buffered is skipped, because the buffered
                    // value is the newer one and was already yielded above.
                    if (this.cacheEnabled && this.cache.ContainsKey(i.Id))
                        continue;
                    yield return (TValue) i.Value;
                }
            }
        }

        public int Count
        {
            get
            {
                // Without a buffer the store's own count is exact; with one, Keys is needed to
                // avoid counting a key twice. Example: 100 flushed keys plus key "a" re-added to
                // the buffer gives 101 raw entries but Keys.Count 100.
                if (!this.cacheEnabled)
                    return this.dbCache.Count();
                return this.Keys.Count;
            }
        }

        public bool IsReadOnly => false;

        public int CacheSize
        {
            get => this.cacheSize;
            set
            {
                // A dictionary built without a user id stays unbuffered for its whole life.
                if (this.noCache)
                {
                    throw new ArgumentException("Cannot Set Cache Size for an Unbuffered dictionary.");
                }

                this.cacheSize = value;
                // Zero or a negative size turns buffering off, so later Adds save each record
                // straight to the store.
                this.cacheEnabled = this.cacheSize > 0;
            }
        }


        public SqliteBackedDictionary(Configuration config, string userId, string name, bool caseInsensitive = false)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));
            ThrowIf.Argument.IsEmpty(name, nameof(name));

            this.CaseInsensitive = caseInsensitive;
            if (caseInsensitive)
                this.cache = new Dictionary<string, TValue>(StringComparer.InvariantCultureIgnoreCase);
            else
                this.cache = new Dictionary<string, TValue>();

            if (string.IsNullOrEmpty(userId))
            {
                // This must run before noCache is set, since the setter throws once noCache is
                // true.
                this.CacheSize = 0;
                this.noCache = true;
            }

            // The owner id is the hash of userId followed by name; a null userId concatenates as
            // empty, so only the name is hashed.
            this.userId = StringUtil.SHA1(userId + name);

            this.dbCache = DbAccessFactory.Create(config,
                this.CaseInsensitive ? typeof(InternalBinaryValueCaseInsensitive) : typeof(InternalBinaryValue),
                this.userId, true, false);
        }

        public SqliteBackedDictionary(Configuration config, string name, bool caseInsensitive = false) : this(config,
            null, name, caseInsensitive)
        {
        }

        public void Add(string key, TValue value)
        {
            ThrowIf.Argument.IsNull(key, nameof(key));

            if (this.cacheEnabled)
            {
                lock (this.locker)
                {
                    // Example: with the default size 100 and 100 buffered entries, adding a 101st
                    // key first bulk-inserts those 100 and clears the buffer, then buffers the new
                    // one. The flush happens even when the key is already buffered.
                    if (this.cache.Count >= this.cacheSize)
                    {
                        this.FlushToDb();
                    }

                    // Overwrites a buffered value with the same key instead of throwing.
                    this.cache[key] = value;
                }
            }
            else
            {
                InternalBinaryValue i;
                if (!this.CaseInsensitive)
                {
                    i = new InternalBinaryValue
                    {
                        UserId = this.userId,
                        Id = key,
                        Value = value
                    };
                }
                else
                {
                    i = new InternalBinaryValueCaseInsensitive
                    {
                        UserId = this.userId,
                        Id = key,
                        Value = value
                    };
                }

                // Unbuffered path: one Save per call, outside the lock.
                this.dbCache.Save(i);
            }
        }

        public void Add(KeyValuePair<string, TValue> item)
        {
            ThrowIf.Argument.IsNull(item, nameof(item));
            this.Add(item.Key, item.Value);
        }

        // this function is only safe to call from lock of locker!
        private void FlushToDb()
        {
            // Repeats the caller's size check, so calling it with a smaller buffer does nothing.
            if (this.cache.Count >= this.cacheSize)
            {
                // flush it so that we can do a buncha inserts
                var list = new List<Dictionary<string, object>>(this.cacheSize);
                foreach (var j in this.cache)
                {
                    InternalBinaryValue i;
                    if (!this.CaseInsensitive)
                    {
                        i = new InternalBinaryValue
                        {
                            UserId = this.userId,
                            Id = j.Key,
                            Value = j.Value
                        };
                    }
                    else
                    {
                        i = new InternalBinaryValueCaseInsensitive
                        {
                            UserId = this.userId,
                            Id = j.Key,
                            Value = j.Value
                        };
                    }

                    // Each record is turned into its column dictionary for the bulk insert.
                    list.Add((Dictionary<string, object>) i.AsDictionary());
                }

                this.dbCache.BulkInsert(list);
                // The buffer is emptied only after BulkInsert returns, so an exception there
                // leaves the entries buffered.
                this.cache.Clear();
            }
        }

        public void Clear()
        {
            if (this.cacheEnabled)
                lock (this.locker)
                {
                    // Empties the buffer first, then rebuilds the store, leaving both sides empty.
                    this.cache.Clear();
                }

            this.dbCache.Recreate();
        }

        public bool Contains(KeyValuePair<string, TValue> item)
        {
            ThrowIf.Argument.IsNull(item, nameof(item));

            return this.ContainsKey(item.Key);
        }

        public bool ContainsKey(string key)
        {
            ThrowIf.Argument.IsNull(key, nameof(key));

            // Buffer is checked here without taking the lock, before a store existence query.
            if (this.cacheEnabled && this.cache.ContainsKey(key))
                return true;

            InternalBinaryValue i;
            if (!this.CaseInsensitive)
            {
                i = new InternalBinaryValue
                {
                    UserId = this.userId,
                    Id = key
                };
            }
            else
            {
                i = new InternalBinaryValueCaseInsensitive { UserId = this.userId, Id = key };
            }

            return this.dbCache.Exists(i);
        }

        public bool Remove(string key)
        {
            ThrowIf.Argument.IsNull(key, nameof(key));

            var removed = false;
            if (this.cacheEnabled)
            {
                lock (this.locker)
                {
                    if (this.cache.Remove(key))
                        removed = true;
                }
            }

            // The non-short-circuit operator makes Delete run even when the buffer removal already
            // succeeded, since a re-added key can exist in both places.
            return removed | this.dbCache.Delete(key);
        }

        public bool Remove(KeyValuePair<string, TValue> item)
        {
            ThrowIf.Argument.IsNull(item, nameof(item));

            return this.Remove(item.Key);
        }

        public bool TryGetValue(string key, out TValue value)
        {
            ThrowIf.Argument.IsNull(key, nameof(key));

            if (this.cacheEnabled)
                lock (this.locker)
                {
                    // A buffered hit returns without touching the store.
                    if (this.cache.TryGetValue(key, out value))
                        return true;
                }

            InternalBinaryValue i;
            if (!this.CaseInsensitive)
            {
                i = new InternalBinaryValue
                {
                    UserId = this.userId
                };
            }
            else
            {
                i = new InternalBinaryValueCaseInsensitive { UserId = this.userId };
            }

            // Load fills the wrapper's Value from the record with this key and owner id.
            if (this.dbCache.Load(i, key))
            {
                value = (TValue) i.Value;
                return true;
            }

            // A miss leaves value at default, which is null for reference types.
            value = default(TValue);
            return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
        {
            // Iterates a key snapshot and looks each one up again; a key removed in between fails
            // TryGetValue and is skipped.
            foreach (var key in this.Keys)
            {
                if (this.TryGetValue(key, out var value))
                    yield return new KeyValuePair<string, TValue>(key, value);
            }
        }

        public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex)
        {
            ThrowIf.Argument.IsNull(array, nameof(array));

            foreach (var kvp in this)
            {
                // No length check is made; an array too short for all entries throws
                // IndexOutOfRangeException partway through copying.
                array[arrayIndex++] = kvp;
            }
        }


        public void Dispose()
        {
            // Disposal discards the stored data rather than keeping it.
            this.dbCache.DeleteBackingFile();
        }
#region "store"

        private readonly object locker = new object();
        /// <summary>
        /// Write buffer; its comparer follows the case-insensitive flag.
        /// </summary>
        private readonly Dictionary<string, TValue> cache;
        /// <summary>
        /// Buffer capacity before a flush; default 100.
        /// </summary>
        private int cacheSize = 100;
        private bool cacheEnabled = true;
        /// <summary>
        /// Hashed owner id stamped on every record this instance writes or queries.
        /// </summary>
        private readonly string userId;
        private readonly IDbAccess dbCache;
        /// <summary>
        /// Set when no user id was given; blocks any later CacheSize change.
        /// </summary>
        private readonly bool noCache;
        private readonly bool CaseInsensitive;

#endregion
    }
}
