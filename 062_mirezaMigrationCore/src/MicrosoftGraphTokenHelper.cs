/*
 * Reads, writes and removes Microsoft Graph OAuth tokens held as MicrosoftGraphOAuthCache records.
 * It also checks a granted scope string against the required delegated scopes. OAuth2TokenSave
 * turns a MicrosoftGraphToken into a cache record under the given identifier. GetToken loads that
 * record back by the same identifier and returns null when Load fails. Argument checks run before
 * the try blocks, so bad arguments throw without being logged, while storage failures are logged
 * and rethrown.
 */
using mireza.Common;

using NLog;

using Pri.LongPath;

using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public static class MicrosoftGraphTokenHelper
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(MicrosoftGraphTokenHelper));
        /// <summary>
        /// These are the default scopes that ValidateDelegatedScopes requires when the caller
        /// passes no set of its own. Group.ReadWrite.All is its one entry.
        /// </summary>
        private static HashSet<string> delegatedScopes = new HashSet<string>()
        {
            "Group.ReadWrite.All"
        };
        public static MicrosoftGraphOAuthCache GetToken(Configuration configuration, string tokenIdentifier)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            try
            {
                var oAuthToken = new MicrosoftGraphOAuthCache(configuration, tokenIdentifier);
                // Returns null, not an empty record, when Load returns false, so callers must
                // check for null.
                return oAuthToken.Load(oAuthToken.Id) ? oAuthToken : null;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetToken Error:{0}", ex.Message);
                throw;
            }
        }
        public static void OAuth2TokenSave(Configuration configuration, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(microsoftGraphToken, nameof(microsoftGraphToken));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            try
            {
                var oAuthToken = new MicrosoftGraphOAuthCache(configuration, tokenIdentifier)
                {
                    AccessToken = microsoftGraphToken.AccessToken,
                    ExpiresIn = microsoftGraphToken.ExpiresIn,
                    RefreshToken = !string.IsNullOrEmpty(microsoftGraphToken.RefreshToken) ? microsoftGraphToken.RefreshToken : string.Empty,
                    Scope = !string.IsNullOrEmpty(microsoftGraphToken.Scope) ? microsoftGraphToken.Scope : string.Empty,
                    TokenType = microsoftGraphToken.TokenType,
                    Locker = Guid.NewGuid().ToString()
                };

                oAuthToken.Save();

            }
            catch (Exception ex)
            {
                logger.Error(ex, "OAuth2TokenSave Error:{0}", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Clear the Token
        /// </summary>
        /// <param name="configuration"></param>
        public static void Clear(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            DatabaseCreator.SQLiteClearAllPools();
            var targetPath = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, "microsoftgraph");

            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }

        }

        /// <summary>
        /// Validate the Scopes against the delegated Scopes
        /// </summary>
        /// <param name="validateScopes">Scope that need to be validated</param>
        /// <param name="requiredScopes">(Optional) Overwrite the Required Scopes</param>
        /// <returns>string with the missing Scopes</returns>
        public static string ValidateDelegatedScopes(string validateScopes, HashSet<string> requiredScopes = null)
        {
            // Set the requierd Scopes
            if (requiredScopes == null)
                requiredScopes = delegatedScopes;

            // Null or empty input counts as nothing granted, so every required scope is reported.
            // With the default set the result is "Group.ReadWrite.All".
            if (string.IsNullOrEmpty(validateScopes))
            {
                return string.Join(", ", requiredScopes);
            }

            // The string is split on spaces with empty entries dropped, so "User.Read
            // Group.ReadWrite.All" gives two entries. Except uses the default case-sensitive
            // string comparer and removes duplicates, so "group.readwrite.all" would still count
            // as missing.
            string[] givenScopes = validateScopes.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Get the Missing Scopes
            IEnumerable<string> missingScopes = requiredScopes.Except(givenScopes);

            // An empty result means nothing is missing. For the input "User.Read" with the default
            // set, the result is "Group.ReadWrite.All".
            return string.Join(", ", missingScopes);
        }

    }
}
