/*
 * Wraps the process-wide MemoryCache.Default behind ICacheProvider, so every instance shares one
 * store; reference types come back through a cast and value types come back as nullables.
 */
using PoweredBy.Common.Interfaces;
using System;
using System.Runtime.Caching;

namespace PoweredBy.Domain.CacheProviders
{
    public class MemoryCacheProvider : ICacheProvider
    {
        private readonly ObjectCache cache;

        public MemoryCacheProvider()
        {
            cache = MemoryCache.Default;
        }

        public T Get<T>(String key) where T : class
        {
            object result = cache.Get(key);
            if (result == null)
            {
                return null;
            }
            // Throws InvalidCastException if another caller stored a different type under this
            // key.
            return (T) result;
        }

        public T? GetOrNull<T>(String key) where T : struct
        {
            T? result = (T?) cache.Get(key);
            if (result == null)
            {
                return null;
            }
            return result;
        }

        public void Add(String key, object value, DateTime expires)
        {
            // ObjectCache.Add keeps an existing entry and returns false, so removing first lets
            // Add overwrite the old value.
            cache.Remove(key);
            cache.Add(key, value, expires);
        }

        public void Remove(String key)
        {
            cache.Remove(key);
        }
    }
}
