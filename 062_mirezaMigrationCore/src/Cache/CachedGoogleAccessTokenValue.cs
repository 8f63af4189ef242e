/*
 * Plain token and expiry pair. Unlike CachedGoogleToken, it has no base class and no Save of its
 * own.
 */
using System;

namespace mireza.Migration.Core.Cache
{
    public class CachedGoogleAccessTokenValue
    {
        private string token;
        private DateTime expiry;

        public CachedGoogleAccessTokenValue()
        {
        }

        public string Token { get { return token; } set { token = value; } }
        public DateTime Expiry { get { return expiry; } set { expiry = value; } }
    }
}
