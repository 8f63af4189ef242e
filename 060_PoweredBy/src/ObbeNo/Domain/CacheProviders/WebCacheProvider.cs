/*
 * Exposes the ASP.NET runtime cache through ICacheProvider, so callers can read, store and remove
 * values by string key. Each public method first checks that HttpRuntime.Cache exists. If it does
 * not, the method does nothing or returns null. Add stores entries with an absolute expiry and no
 * sliding expiry.
 */
using System;
using System.Web;
using System.Web.Caching;
using mireza.Common;

namespace PoweredBy.Domain.CacheProviders
{
    /// <summary>
    /// Access to the ASP.NET cache
    /// </summary>
    /// <remarks>
    /// See https://msdn.microsoft.com/en-us/library/73fe8cwf%28v=vs.110%29.aspx
    /// </remarks>
    public class WebCacheProvider : ICacheProvider
    {
        public WebCacheProvider()
        {
        }

        public T Get<T>(string key) where T : class
        {
            if (this.IsCacheNotSupported())
            {
                return null;
            }

            // A missing key casts to null, but a stored value of another type throws
            // InvalidCastException.
            return (T)this.GetCache().Get(key);
        }

        public T? GetOrNull<T>(string key) where T : struct
        {
            if (this.IsCacheNotSupported())
            {
                return null;
            }

            // Unboxing to the nullable type turns a missing key into null.
            var result = (T?)this.GetCache().Get(key);
            if (result == null)
            {
                return null;
            }

            return result;
        }

        public void Add(string key, object value, DateTime absoluteExpiration)
        {
            if (this.IsCacheNotSupported())
            {
                return;
            }

            // Cache.Add keeps an existing entry rather than overwriting it, so removing first lets
            // the new value and expiry take effect.
            this.Remove(key);

            this.GetCache().Add(
                key,
                value,
                null,
                absoluteExpiration,
                Cache.NoSlidingExpiration,
                CacheItemPriority.Normal,
                null);
        }

        public void Remove(string key)
        {
            if (this.IsCacheNotSupported())
            {
                return;
            }

            this.GetCache().Remove(key);
        }

        private bool IsCacheNotSupported()
        {
            return HttpRuntime.Cache == null;
        }

        private Cache GetCache()
        {
            return System.Web.HttpRuntime.Cache;
        }
    }
}
