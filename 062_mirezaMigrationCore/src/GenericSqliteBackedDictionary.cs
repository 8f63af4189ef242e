using System.Collections;
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.Database;
using System;
using System.Linq;

namespace mireza.Migration.Core
{
  /// <summary>
  /// Dictionary that caches to memory until the dictionary reaches 'cacheSize'. At that point all values are 
  /// cached to a sqlite database to be read later as needed.
  /// </summary>
  /// <typeparam name="TDb">A data object that implements IInternalBinaryValue</typeparam>
  public class GenericSqliteBackedDictionary<TDb, TValue> : IDictionary<string, TValue>, IDisposable where TDb : IInternalBinaryValue, new()
  {
    /// <summary>
    /// Live entries when _limitCacheSize is true; it is emptied each time it reaches _cacheSize and
    /// spilled to the database.
    /// </summary>
    private readonly Dictionary<string, TValue> _dictionary;
    private readonly string _userId;
    private readonly IDbAccess _dbAccess;
    private readonly bool _sizeLocked;
    private readonly object _lock = new object();
    private bool _limitCacheSize = true;
    private int _cacheSize = 100;

    /// <summary>
    /// Create a Dictionary that caches to memory until the dictionary reaches 'cacheSize'. At that point all values are 
    /// cached to a sqlite database to be read later as needed.
    /// </summary>
    /// <param name="caseInsensitive">True if the dictionary should be case insensitive</param>
    public GenericSqliteBackedDictionary(Configuration config, string userId, string name, bool caseInsensitive = false)
    {
      ThrowIf.Argument.IsNull(config, nameof(config));
      ThrowIf.Argument.IsEmpty(name, nameof(name));

      _dictionary = caseInsensitive ? new Dictionary<string, TValue>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, TValue>();
      // With no userId every write goes straight to the database and the size can never be changed
      // later.
      if (string.IsNullOrEmpty(userId))
      {
        //Default the cache to the size of zero to save all objects
        this.CacheSize = 0;
        _sizeLocked = true;
      }
      // The database key hashes userId and name together, so two dictionaries with the same name
      // but different users do not share rows.
      _userId = StringUtil.SHA1(userId + name);
      _dbAccess = DbAccessFactory.Create(config, typeof(TDb), _userId, true, false, caseInsensitive);
    }

    /// <summary>
    /// Create a Dictionary that caches to memory until the dictionary reaches 'cacheSize'. At that point all values are 
    /// cached to a sqlite database to be read later as needed.
    /// </summary>
    /// <param name="caseInsensitive">True if the dictionary should be case insensitive</param>
    public GenericSqliteBackedDictionary(Configuration config, string name, bool caseInsensitive = false) : this(config, null, name, caseInsensitive) { }

    // IDictionary
    public TValue this[string key]
    {
      get { return this.Get(key); }
      set { this.Add(key, value); }
    }

    private TValue Get(string o)
    {
      TValue value;
      if (this.TryGetValue(o, out value))
      {
        return value;
      }
      throw new KeyNotFoundException();
    }

    public ICollection<string> Keys
    {
      get
      {
        // A set, so a key held both in memory and in the database is counted once.
        var keys = new HashSet<string>();
        // Load keys from database
        foreach (var key in this._dbAccess.GetAllEntries().Select(o => o.Id))
        {
          keys.Add(key);
        }


        // If there are items in the memory cache add them to the keys collection
        // This should override database values with the same key
        if (this._limitCacheSize)
        {
          lock (this._lock)
          {
            foreach (var key in this._dictionary.Keys)
            {
              keys.Add(key);
            }
          }
        }
        return keys;
      }
    }
    public ICollection<TValue> Values { get { return new List<TValue>(this.ValuesEnumerable); } }

    public IEnumerable<TValue> ValuesEnumerable
    {
      get
      {
        // Load objects from memory
        if (this._limitCacheSize)
        {
          lock (this._lock)
          {
            foreach (var value in this._dictionary.Values)
            {
              yield return value;
            }
          }
        }

        // Load objects from database
        foreach (var tDoc in this._dbAccess.GetObjectsDeferred<TDb>())
        {
          // if we are limiting cache size then an item that is both in the dict and the database
          // would have already been returned from the above foreach look, so we skip it here
          if (_limitCacheSize && _dictionary.ContainsKey(tDoc.Id))
            continue;
          yield return AsValue(tDoc.Value);
        }
      }
    }

    /// <summary>
    /// With no memory cache the database count is exact; otherwise keys are merged so that
    /// overlapping entries are not counted twice.
    /// </summary>
    public int Count
    {
      get
      {
        if (!_limitCacheSize)
          return _dbAccess.Count(null);

        return this.Keys.Count;
      }
    }
    public bool IsReadOnly { get { return false; } }
    public int CacheSize
    {
      get
      {
        return _cacheSize;
      }
      set
      {
        // A dictionary built without a userId keeps a cache size of zero for its whole life.
        if (_sizeLocked)
          throw new ArgumentException(nameof(CacheSize));
        this._cacheSize = value;
        // Zero or a negative value turns off the memory cache, so later adds write each entry to
        // the database.
        this._limitCacheSize = this._cacheSize > 0;
        if (!this._limitCacheSize && this._dictionary.Count > 0)
        {
          lock (this._lock)
          {
            CheckDumpToDb();
          }
        }
      }
    }

    public void Add(string key, TValue value)
    {
      ThrowIf.Argument.IsNull(key, nameof(key));

      if (_limitCacheSize)
      {
        lock (this._lock)
        {
          // Spilling runs before the insert, so after an add the memory holds between 1 and
          // _cacheSize entries. For example, with a size of 100 the 101st add flushes 100 entries
          // and then stores one.
          CheckDumpToDb();
          this._dictionary[key] = value;
        }
      }
      else
      {
        var doc = new TDb
        {
          UserId = _userId,
          Id = key,
          Value = value
        };
        _dbAccess.Save(doc);
      }
    }
    public void Add(KeyValuePair<string, TValue> item)
    {
      ThrowIf.Argument.IsNull(item, nameof(item));
      this.Add(item.Key, item.Value);
    }
    public void Add(string key)
    {
      this.Add(key, default(TValue));
    }

    private void CheckDumpToDb()
    {
      // The whole memory cache is written in one bulk insert rather than one row at a time.
      if (_dictionary.Count >= _cacheSize)
      {
        // Dump data to the backing database
        var dbObjects = new List<Dictionary<string, object>>(_dictionary.Count);
        foreach (var value in _dictionary)
        {
          TDb tDoc = new TDb { UserId = _userId, Id = value.Key, Value = value.Value };
          dbObjects.Add((Dictionary<string, object>)tDoc.AsDictionary());
        }

        _dbAccess.BulkInsert(dbObjects);

        // Clear the in-memory dictionary
        _dictionary.Clear();
      }
    }

    public void Clear()
    {
      if (_limitCacheSize)
      {
        lock (this._lock)
        {
          this._dictionary.Clear();
        }
      }
      // The database is rebuilt even in memory mode, because earlier spills may have left rows
      // there.
      this._dbAccess.Recreate();
    }
    public bool Contains(KeyValuePair<string, TValue> item)
    {
      ThrowIf.Argument.IsNull(item, nameof(item));

      return ContainsKey(item.Key);
    }
    public bool ContainsKey(string key)
    {
      ThrowIf.Argument.IsNull(key, nameof(key));

      lock (this._lock)
      {
        if (_limitCacheSize && this._dictionary.ContainsKey(key))
        {
          return true;
        }
      }

      var doc = new TDb
      {
        UserId = _userId,
        Id = key
      };
      return this._dbAccess.Exists(doc);
    }
    public bool Remove(string key)
    {
      ThrowIf.Argument.IsNull(key, nameof(key));

      var returnValue = false;
      if (_limitCacheSize)
      {
        lock (this._lock)
        {
          if (this._dictionary.Remove(key))
          {
            returnValue = true;
          }
        }
      }
      // Non-short-circuit OR, so the database row is always deleted even when the key was also
      // found in memory.
      return returnValue | _dbAccess.Delete(key);
    }
    public bool Remove(KeyValuePair<string, TValue> item)
    {
      ThrowIf.Argument.IsNull(item, nameof(item));
      return Remove(item.Key);
    }
    public bool TryGetValue(string key, out TValue value)
    {
      ThrowIf.Argument.IsNull(key, nameof(key));

      lock (this._lock)
      {
        // Memory is checked first because it holds the most recent value for a key that was
        // spilled earlier.
        if (_limitCacheSize && this._dictionary.TryGetValue(key, out value))
        {
          return true;
        }
      }

      var doc = new TDb
      {
        UserId = _userId
      };
      if (this._dbAccess.Load(doc, key))
      {
        value = AsValue(doc.Value);
        return true;
      }
      value = default(TValue);
      return false;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumeratorInternal().GetEnumerator();
    }

    public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
    {
      return this.GetEnumeratorInternal().GetEnumerator();
    }

    private IEnumerable<KeyValuePair<string, TValue>> GetEnumeratorInternal()
    {
      // Load values from memory
      if (_limitCacheSize)
      {
        // The lock stays held while the caller iterates memory entries, so other threads block
        // until enumeration moves on to the database part.
        lock (this._lock)
        {
          foreach (var value in this._dictionary)
          {
            yield return value;
          }
        }
      }

      // Load objects from database
      foreach (var doc in this._dbAccess.GetObjectsDeferred<TDb>())
      {
        // if we are limiting cache size then an item that is both in the dict and the database
        // would have already been returned from the above foreach look, so we skip it here
        if (_limitCacheSize && _dictionary.ContainsKey(doc.Id))
          continue;
        yield return new KeyValuePair<string, TValue>(doc.Id, AsValue(doc.Value));
      }
    }

    public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex)
    {
      ThrowIf.Argument.IsNull(array, nameof(array));
      // An empty array fails here even when the dictionary is empty, because the upper bound
      // becomes -1.
      ThrowIf.Argument.IsOutOfRange(arrayIndex, 0, array.Length - 1, nameof(arrayIndex));

      if (this.Count > array.Length - arrayIndex)
      {
        throw new ArgumentException("array");
      }

      foreach (var item in this)
      {
        array[arrayIndex] = item;
        arrayIndex++;
      }
    }

    /// <summary>
    /// Deletes the backing file, so the data does not outlive this instance.
    /// </summary>
    public void Dispose()
    {
      _dbAccess.DeleteBackingFile();
    }

    /// <summary>
    /// The stored value as TValue: a JSON-serialized value is read back by DbBase as a JSON token
    /// (or a primitive of another width), which is converted rather than cast.
    /// </summary>
    private static TValue AsValue(object value)
    {
      return value is TValue typed ? typed : value == null ? default(TValue) : Newtonsoft.Json.Linq.JToken.FromObject(value).ToObject<TValue>();
    }
  }
}
