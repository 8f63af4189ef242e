/*
 * Reads, writes and wipes cached Google OAuth2 tokens keyed by email and scope, using a
 * CachedGoogleToken for each entry. GetToken and OAuth2TokenIssued catch exceptions and log them
 * at debug level, so a cache failure yields null or a lost save rather than an error. Clear
 * deletes the whole auth cache database file after clearing the SQLite connection pools.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;

    using NLog;

    using System;
    using System.Data.SQLite;
    using System.IO;

    /// <summary>
    /// Helper class for enabling the setup of tokens in the tool. 
    /// </summary>
    public class GoogleTokenHelper
    {
        static Logger logger = LogManager.GetLogger("GoogleTokenHelper");

        private Configuration configuration;

        public GoogleTokenHelper(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public static CachedGoogleToken GetToken(Configuration configuration, string email, string scope)
        {
            try
            {
                var acc = new CachedGoogleToken(configuration, email, scope);
                // Returns null both when no stored entry matches the id and when loading throws.
                return acc.Load(acc.Id) ? acc : null;
            }
            catch (Exception ex)
            {

                logger.Debug("Error retrieving token from cache: " + ex.Message);

                return null;
            }
        }

        public void OAuth2TokenIssued(string email, string scope, string token, DateTime expires)
        {
            try
            {
                var registry = new CachedGoogleToken(configuration, email, scope);
                registry.Token = token;
                registry.Expiry = expires;
                registry.Save();
            }
            catch (Exception ex)
            {
                logger.Debug("Error saving token from cache: " + ex.Message);

            }
        }

        public static void Clear(Configuration configuration)
        {
            // Pools are cleared first so that pooled connections release the database file before
            // it is deleted.
            SQLiteConnection.ClearAllPools();

            string database = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName);
            if (File.Exists(database))
            {
                File.Delete(database);
            }
        }
    }
}
