/*
 * Static helpers that persist Dropbox OAuth tokens and PKCE verifier/challenge pairs per user
 * email through InternalBase Load/Save, and that query or store cached InternalDropboxItem rows.
 * The token and PKCE methods catch every exception, log it at Debug level and return null or
 * nothing, so callers see a failure only as a missing record. Clear deletes the auth cache file
 * after emptying the SQLite connection pools.
 */
using mireza.Common;
using mireza.Common.Database;

using NLog;

using Pri.LongPath;

using System;
using System.Collections.Generic;

using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core
{
    public static class DropboxDatabaseHelper
    {
        private static readonly Logger logger = LogManager.GetLogger("DROPBOX");

        /// <summary>
        /// The constructor sets Id to the email, so Load(auth.Id) finds the row for that email;
        /// returns null when there is no row or on any exception.
        /// </summary>
        public static DropboxOAuthCache GetToken(Configuration configuration, string email)
        {
            try
            {
                var auth = new DropboxOAuthCache(configuration, email);

                return auth.Load(auth.Id) ? auth : null;
            }
            catch (Exception e)
            {
                logger.Debug("GetDropboxToken {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies the five token fields onto a fresh instance bound to the email, so the stored row
        /// is keyed by the email whatever Id the passed token carries; failures are only logged.
        /// </summary>
        public static void SaveToken(Configuration configuration, string email, DropboxOAuthCache token)
        {
            try
            {
                var toSave = new DropboxOAuthCache(configuration, email);

                toSave.AccessToken = token.AccessToken;
                toSave.TokenType = token.TokenType;
                toSave.TeamId = token.TeamId;
                toSave.RefreshToken = token.RefreshToken;
                toSave.ExpiresIn = token.ExpiresIn;

                toSave.Save();
            }
            catch (Exception e)
            {
                logger.Debug("SaveDropboxToken {0}", e.Message);
            }
        }

        public static DropboxPKCE GetDropboxPKCE(Configuration configuration, string email)
        {
            try
            {
                var pkce = new DropboxPKCE(configuration, email);

                return pkce.Load(pkce.Id) ? pkce : null;
            }
            catch (Exception e)
            {
                logger.Debug("GetDropboxToken {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Besides copying the verifier and challenge, it sets UserId and Id to the email and gives
        /// Locker a new GUID on every save.
        /// </summary>
        public static void SaveDropboxPKCE(Configuration configuration, string email, DropboxPKCE token)
        {
            try
            {
                var toSave = new DropboxPKCE(configuration, email);

                toSave.CodeChallenge = token.CodeChallenge;
                toSave.CodeVerifier = token.CodeVerifier;

                toSave.UserId = email;
                toSave.Id = email;

                toSave.Locker = Guid.NewGuid().ToString();

                toSave.Save();
            }
            catch (Exception e)
            {
                logger.Debug("SaveDropboxToken {0}", e.Message);
            }
        }

        #region Items

        public static void Clear(Configuration configuration)
        {
            // Pools are cleared first so pooled SQLite connections do not keep the database file
            // open during the delete.
            DatabaseCreator.SQLiteClearAllPools();

            var cacheLocation = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, FileNames.DROPBOX_AUTH_DB);

            // A missing file makes this a no-op; File comes from Pri.LongPath, which supports
            // paths longer than the classic limit.
            if (File.Exists(cacheLocation))
            {
                File.Delete(cacheLocation);
            }
        }

        /// <summary>
        /// Matches the named column against the value case-insensitively (SQLite NOCASE) and
        /// returns every matching row.
        /// </summary>
        public static List<InternalDropboxItem> GetDropboxItem(IDbAccess dbAccess, string name, string value)
        {
            var constraints = new List<DbConstraint>
            {
                new DbConstraint
                {
                    Name = name, Value = value, CollatingSequence = "NOCASE"
                }
            };

            return dbAccess.GetObjects<InternalDropboxItem>(constraints);
        }

        /// <summary>
        /// Rows are keyed by the SHA1 of the path; returns null for an empty path or when no row
        /// loads.
        /// </summary>
        public static InternalDropboxItem GetInternalDropboxItemById(IDbAccess dbAccess, string path, Configuration configuration, string userId)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var item = new InternalDropboxItem(configuration, userId);

                if (dbAccess.Load(item, StringUtil.SHA1(path)))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Saves with true passed to Save and returns false only for a null item.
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

        #endregion
    }
}
