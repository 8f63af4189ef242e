/*
 * Declares a cache of Google access tokens kept per email and scope, each with an expiry time.
 */
using System;

namespace mireza.Migration.Core.Cache
{
   public interface IGoogleAccessTokenCache
   {
      string BuildHashedTokenId(string email, string scope);

      void OAuth2TokenIssued(string email, string scope, string token, DateTime expires);

      CachedGoogleAccessTokenValue GetToken(string email, string scope);
   }
}
