using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A cache of objects by key, each kept until its expiry time.
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>The object cached under the key, or the factory's new one, cached until expires.</summary>
        T GetOrAddClass<T>(string key, Func<T> factory, DateTime expires) where T : class;
    }

    /// <summary>ICacheManager over a cache provider (by default the process memory cache).</summary>
    public class CacheManager : ICacheManager
    {
        private readonly ICacheProvider cacheProvider;
        private readonly object padlock = new object();

        public CacheManager() : this(new MemoryCacheProvider())
        {
        }

        public CacheManager(ICacheProvider cacheProvider)
        {
            this.cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
        }

        public T GetOrAddClass<T>(string key, Func<T> factory, DateTime expires) where T : class
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            lock (padlock)
            {
                var cached = cacheProvider.Get<T>(key);
                if (cached != null)
                {
                    return cached;
                }

                var created = factory();
                if (created != null)
                {
                    cacheProvider.Add(key, created, expires);
                }

                return created;
            }
        }
    }
}
