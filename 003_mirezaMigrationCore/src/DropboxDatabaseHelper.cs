/*
 * Reads and writes Dropbox authorization state and cached Dropbox items through InternalBase
 * persistence. Token and PKCE records are keyed by the user's email. Their getters return null
 * both when nothing is stored and when loading throws. Their savers log failures at Debug level
 * and return nothing, so callers cannot tell that a save failed. Clear removes the application's
 * auth cache file. The item helpers work on a caller-supplied IDbAccess: a case-insensitive lookup
 * by any column, a load by the SHA1 of a path, and a save.
 */
using mireza.Common;
using mireza.Common.Database;
using NLog;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace mireza.Migration.Core
{
    public static class DropboxDatabaseHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger("DropboxDatabaseHelper");

        public static DropboxOAuthCache GetToken(Configuration configuration, String email)
        {
            try
            {
                var cache = new DropboxOAuthCache(configuration, email);
                // Null when no row exists for this email.
                return cache.Load(cache.Id) ? cache : null;
            }
            catch (Exception ex)
            {
                _logger.Debug("GetToken failed " + ex.Message);
                return null;
            }
        }

        public static void SaveToken(Configuration configuration, String email, DropboxOAuthCache token)
        {
            try
            {
                // Only access token, token type and team id are copied, into a fresh object keyed
                // by email.
                var cache = new DropboxOAuthCache(configuration, email)
                {
                    AccessToken = token.AccessToken,
                    TokenType = token.TokenType,
                    TeamId = token.TeamId
                };
                cache.Save();
            }
            catch (Exception ex)
            {
                _logger.Debug("SaveToken failed " + ex.Message);
            }
        }

        public static DropboxPKCE GetDropboxPKCE(Configuration configuration, String email)
        {
            try
            {
                var cache = new DropboxPKCE(configuration, email);
                return cache.Load(cache.Id) ? cache : null;
            }
            catch (Exception ex)
            {
                _logger.Debug("GetToken failed " + ex.Message);
                return null;
            }
        }

        public static void SaveDropboxPKCE(Configuration configuration, String email, DropboxPKCE token)
        {
            try
            {
                // Id and UserId both become the email, and Locker gets a new GUID on every save.
                var cache = new DropboxPKCE(configuration, email)
                {
                    CodeChallenge = token.CodeChallenge,
                    CodeVerifier = token.CodeVerifier,
                    UserId = email,
                    Id = email,
                    Locker = Guid.NewGuid().ToString()
                };
                cache.Save();
            }
            catch (Exception ex)
            {
                _logger.Debug("SaveToken failed " + ex.Message);
            }
        }

        public static void Clear(Configuration configuration)
        {
            // Pooled SQLite connections can hold the file open, which would make the delete fail.
            SQLiteConnection.ClearAllPools();
            string dbConnectionString = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName);
            if (File.Exists(dbConnectionString))
            {
                File.Delete(dbConnectionString);
            }
        }

        /// <summary>
        /// NOCASE makes the comparison case-insensitive for ASCII letters; every matching row is
        /// returned.
        /// </summary>
        public static List<InternalDropboxItem> GetDropboxItem(IDbAccess dbAccess, string name, string value)
        {
            var lookupIdConstraint = new List<DbConstraint>()
            {
                new DbConstraint()
                {
                    Name = name,
                    Value = value,
                    CollatingSequence = "NOCASE"
                }
            };

            return dbAccess.GetObjects<InternalDropboxItem>(lookupIdConstraint, null);
        }


        /// <summary>
        /// The id is the SHA1 of the path, so the lookup is exact on the path text; an empty or
        /// null path, or a missing row, gives null.
        /// </summary>
        public static InternalDropboxItem GetInternalDropboxItemById(IDbAccess dbAccess, String path, Configuration configuration, String userId)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var file = new InternalDropboxItem(configuration, userId);
                if (dbAccess.Load(file, StringUtil.SHA1(path)))
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// The result of Save itself is not checked; false is returned only for a null item.
        /// </summary>
        public static bool AddUpdateItemCache(InternalDropboxItem item)
        {
            if (item != null)
            {
                item.Save(true);
                return true;
            }
            return false;
        }
    }
}
