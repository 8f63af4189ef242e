using System;

namespace mireza.Common
{
    /// <summary>
    /// Keyed cache with expiring entries; Get returns reference types, GetOrNull value types as
    /// nullable.
    /// </summary>
    public interface ICacheProvider
    {
        T Get<T>(string key) where T : class;
        T? GetOrNull<T>(string key) where T : struct;
        void Add(string key, object value, DateTime expires);
        void Remove(string key);
    }
}
