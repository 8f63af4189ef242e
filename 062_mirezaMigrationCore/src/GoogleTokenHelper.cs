using NLog;
using System;
using mireza.Migration.Core.Cache;
using mireza.Migration.Core.Enums;
using System.IO;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Caches OAuth2 access tokens per email, scope and direction in local storage, so a token need
    /// not be fetched again for every call.
    /// </summary>
    public class GoogleTokenHelper : IGoogleAccessTokenCache
    {
        #region private fields

        private static readonly Logger Logger = LogManager.GetLogger("Renroria.Migration.Core.GoogleTokenHelper");

        private readonly Configuration _configuration;
        private readonly Direction _direction;

        #endregion private fields

        /// <summary>
        /// instance contructor, that provides context.
        /// </summary>
        /// <param name="configuration"></param> 
        /// <param name="direction"></param>
        public GoogleTokenHelper(Configuration configuration, Direction direction)
        {
            this._configuration = configuration;
            this._direction = direction;
        }

        public string BuildHashedTokenId(string email, string scope)
        {
            string hashId = GetHashedTokenId(email, scope, this._direction);
            return hashId;
        }

        /// <summary>
        ///  Gets a token from the cache, needed so the token does not have to be re-fetched every time.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="scope"></param>
        /// <returns></returns>
        public CachedGoogleAccessTokenValue GetToken(string email, string scope)
        {
            return GetToken(this._configuration, email, scope, this._direction);
        }

        public static string GetHashedTokenId(string email, string scope, Direction direction)
        {
            var id = string.Format("{0}_{1}_{2}", email, scope, direction);
            string hashId = StringUtil.SHA1(id);
            return hashId;
        }

        /// <summary>
        /// Gets a token from the cache, needed so the token does not have to be re-fetched every time.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="email"></param>
        /// <param name="scope"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static CachedGoogleAccessTokenValue GetToken(Configuration configuration, string email, string scope, Direction direction)
        {
            try
            {
                CachedGoogleToken cachedToken, gc = new CachedGoogleToken(configuration, email, scope, direction);
                cachedToken = gc.Load(gc.Id) ? gc : null;
                if (cachedToken != null)
                {
                    // stored in server time
                    cachedToken.Expiry = cachedToken.Expiry.ToUniversalTime();
                    Logger.Trace("GetToken {0} for {1} exipery {2}", email, scope, cachedToken.Expiry);

                    return new CachedGoogleAccessTokenValue
                    {
                        Expiry = cachedToken.Expiry,
                        Token = cachedToken.Token,
                    };
                }

                Logger.Trace("No Cached Token for {0} {1}", email, scope);
            }
            catch (Exception ex)
            {
                Logger.Trace("Errored GetCachedToken for ({0})", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Removes Cached Tokens
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="email"></param>
        /// <param name="scope"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static void DeleteToken(Configuration configuration, string email, string scope, Direction direction)
        {
            try
            {
                CachedGoogleToken gct = new CachedGoogleToken(configuration, email, scope, direction);

                gct.Delete(gct.Id);
                Logger.Trace("Deleted Token of {0} for {1}", email, scope);
            }
            catch (Exception ex)
            {
                Logger.Trace("Errored DeleteToken for ({0})", ex.Message);
            }
        }

        #region IGoogleAccessTokenCache

        /// <summary>
        /// Stores the expiry in UTC so it matches what GetToken hands back. Save failures are only
        /// logged at debug level, so the caller still has its token but it is not cached.
        /// </summary>
        public void OAuth2TokenIssued(string email, string scope, string token, DateTime expires)
        {
            try
            {
                // to UTC
                // added the Email because the Shared File Access , needs access to all users
                CachedGoogleToken gct = new CachedGoogleToken(this._configuration, email, scope, this._direction);

                gct.Token = token;
                gct.Expiry = expires.ToUniversalTime();
                gct.Save();

                Logger.Trace("OAuth2TokenIssued for {0} ({1})", email, scope);
            }
            catch (Exception ex)
            {
                Logger.Debug("Errored OAuth2TokenIssued for ({0})", ex.Message);
            }
        }

        #endregion IGoogleAccessTokenCache

        /// <summary>
        /// Clears the Google Authentication Tokens
        /// </summary>
        /// <param name="configuration"></param>
        public static void Clear(Configuration configuration)
        {
            DatabaseCreator.SQLiteClearAllPools();

            string authCacheFileName = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, "GoogeServiceToken");
            if (File.Exists(authCacheFileName))
            {
                File.Delete(authCacheFileName);
            }
        }
    }
}
