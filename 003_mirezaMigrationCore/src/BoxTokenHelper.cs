/*
 * Reads, writes and deletes cached tokens. Every failure is logged at debug level instead of
 * thrown, so callers must check for a null result.
 */
using mireza.Migration.Core;
using System;
using NLog;
using System.Data.SQLite;
using Pri.LongPath;

namespace mireza.Migration.Core
{
    public static class BoxTokenHelper
    {
        private static readonly Logger log = LogManager.GetLogger(nameof(BoxTokenHelper));

        /// <summary>
        /// Tries to pull cache. Returns null if failed
        /// </summary>
        public static BoxOAuthCache GetToken(Configuration configuration, string email)
        {
            try
            {
                var item = new BoxOAuthCache(configuration, email);
                // Load returning false gives null, just as an exception does.
                return item.Load(item.Id) ? item : null;
            }
            catch (Exception e)
            {
                log.Debug("Failed to get cache: " + e.Message);
                return null;
            }
        }


        /// <summary>
        /// Copies the token fields into a new cache keyed by email. A fresh Locker GUID is set on
        /// every save. Errors are swallowed after logging.
        /// </summary>
        public static void OAuth2TokenSave(Configuration configuration,  string email, BoxOAuthCache token)
        {
            try
            {
                var cache = new BoxOAuthCache(configuration, email)
                {
                    AccessToken = token.AccessToken,
                    ExpiresIn = token.ExpiresIn,
                    RefreshToken = token.RefreshToken,
                    TokenType = token.TokenType,
                    Locker = Guid.NewGuid().ToString()
                };
                cache.Save();
            }
            catch (Exception e)
            {
                log.Debug("Failed to save token cache: " + e.Message);
            }
        }
        public static void Clear(Configuration configuration)
        {
            // Pooled SQLite connections are released first so they no longer hold the file open
            // when it is deleted.
            SQLiteConnection.ClearAllPools();
            // Deletes the whole auth cache file for the application, which affects every user
            // stored in it.
            var filename = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName);
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            
        }
    }
}
