using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using NLog;
using Pri.LongPath;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Helps serialize and persist Microsoft Graph OAuth2 Tokens to a file database
    /// </summary>
    public static class MicrosoftGraphTokenHelper
    {
        private static readonly Logger logger=LogManager.GetLogger("MigrationHistory");

        /// <summary>
        /// Token identifier based on credential type
        /// </summary>
        public static string GetTokenIdentifier(GraphTokenType graphTokenType, string domain)
        {
            switch (graphTokenType)
            {
                case GraphTokenType.Application:
                    // The identifier has the form "wsfed-Application-" followed by the domain, so
                    // Application and DelegateTeamToken keys for the same domain never collide.
                    return string.Format("wsfed-{0}-{1}", GraphTokenType.Application, domain);

                case GraphTokenType.DelegateTeamToken:
                    return string.Format("wsfed-{0}-{1}", GraphTokenType.DelegateTeamToken, domain);

                default:
                    // Any token type other than the two handled here throws an exception and does
                    // not fall back to a default key.
                    throw new ArgumentOutOfRangeException(string.Format("Unknown GraphTokenType {0}", graphTokenType));
            }
        }

        /// <summary>
        /// Loads the tokens for the authentication combination
        /// </summary>
        public static MicrosoftGraphOAuthCache GetToken(Configuration configuration, string email)
        {
            try
            {
                // GetToken returns null when no row exists for the email. Load exceptions are
                // logged and then rethrown.
                var db = new MicrosoftGraphOAuthCache(configuration, email);
                return db.Load(db.Id) ? db : null;

            }
            catch (Exception exp)
            {
                logger.Error(exp, "MicrosoftOAuth2TokenLoad: Exception loading saved token. Error: " + exp.Message);
                throw;
            }
        }


        /// <summary>
        /// Saves a refresh token for the email session
        /// </summary>
        /// <param name="configuration">Configuration for mailbox database</param>
        /// <param name="email">Email that this token belongs, used as the table row key name</param>
        /// <param name="tenantId">Microsoft tenant ID the token belongs to</param>
        /// <param name="token">Microsoft token to save in SQLite database</param>
        public static void OAuth2TokenSave(Configuration configuration, string email, string tenantId, MicrosoftGraphToken token)
        {
            try
            {
                ThrowIf.Argument.IsNull(configuration, nameof(configuration));
                ThrowIf.Argument.IsNull(token, nameof(token));
                // The email is the row key, so an empty email is rejected before anything is
                // saved.
                ThrowIf.Argument.IsEmpty(email, nameof(email));
                ThrowIf.Argument.IsEmpty(tenantId, nameof(tenantId));

                // A null refresh token or scope is stored as "" so the saved row always holds
                // non-null strings for them.
                var db = new MicrosoftGraphOAuthCache(configuration, email)
                {
                    AccessToken = token.AccessToken,
                    ExpiresIn = token.ExpiresIn,
                    RefreshToken = !string.IsNullOrEmpty(token.RefreshToken) ? token.RefreshToken : string.Empty,
                    Scope = !string.IsNullOrEmpty(token.Scope) ? token.Scope : string.Empty,
                    TokenType = token.TokenType,
                    Locker = Guid.NewGuid().ToString(),
                    TenantId = tenantId
                };

                // A save for an email that already has an entry goes to the same row key, which is
                // the email.
                db.Save();
            }
            catch (Exception exp)
            {
                logger.Error(exp, "MicrosoftOAuth2TokenSave: Exception saving token. Error: " + exp.Message);
                throw;
            }

        }

        /// <summary>
        /// Clears the SQLite file database file
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope"), SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void Clear(Configuration configuration)
        {
            // Clear all cached DB pools
            SQLiteConnection.ClearAllPools();
            // Pools are cleared first so that pooled SQLite connections do not keep the file open
            // while it is deleted.
            var filename = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName);
            if (File.Exists(filename))
            {
                // Deleting the file removes the cached tokens for every user at once, not just
                // one.
                File.Delete(filename);
            }
        }
    }








}
