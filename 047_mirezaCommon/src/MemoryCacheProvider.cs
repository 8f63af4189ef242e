/*
 * An ICacheProvider built on MemoryCache.Default, so every instance shares one process-wide cache.
 */
using System;
using System.Runtime.Caching;

namespace mireza.Common
{
    /// <summary>
    /// Assembly: System.Runtime.Caching (in System.Runtime.Caching.dll)
    /// </summary>
    public class MemoryCacheProvider : ICacheProvider
    {
        // Get the default in memory cache:
        private readonly MemoryCache _cache = null;

        public MemoryCacheProvider()
        {
            _cache = MemoryCache.Default;
        }

        public T Get<T>(string key) where T : class
        {
            object cached = _cache.Get(key);
            // A stored value of another type makes this cast throw InvalidCastException.
            return cached == null ? default(T) : (T)cached;
        }

        public T? GetOrNull<T>(string key) where T : struct
        {
            // Unboxes into T?, giving null for a missing key; a stored value of a different type
            // throws.
            T? cached = (T?)_cache.Get(key);
            return cached == null ? null : cached;
        }

        public void Add(string key, object value, DateTime expires)
        {
            // MemoryCache.Add keeps an existing entry and ignores the new value, so the old entry
            // is removed first to make this an overwrite; expires is an absolute expiration.
            _cache.Remove(key);
            _cache.Add(key, value, expires);
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}
