using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.Core.SqlDatabase.Models;
using mireza.Migration.Core.SqlDatabase.Repositories.Postgre;
using Newtonsoft.Json;

namespace mireza.Migration.Core.OAuth.MicrosoftGraph
{
    /// <summary>
    /// Microsoft Graph tokens: those of a migration's configuration (its token cache, by
    /// identifier) and those obtained for a platform connection (kept in the platform database's
    /// AuthData table, by connection, instance and key).
    /// </summary>
    public interface IMicrosoftGraphTokenProvider
    {
        MicrosoftGraphToken GetToken(string connectionString, int connectionId, string key, string instanceId);

        MicrosoftGraphOAuthCache GetToken(Configuration configuration, PlatformType platformType, string key);

        MicrosoftGraphOAuthCache GetToken(string jsonConfiguration, PlatformType platformType, string key);

        void SaveToken(Configuration configuration, string tokenIdentifier, MicrosoftGraphToken tokenData);

        void SaveTokenForConnection(int connectionId, string connectionString, string instanceId, string key, MicrosoftGraphToken token);

        /// <summary>The required scopes that the token's scope text lacks (empty when none).</summary>
        string ValidateDelegatedScopes(string scope, HashSet<string> requiredScopes);
    }

    public class MicrosoftGraphTokenProvider : IMicrosoftGraphTokenProvider
    {
        private readonly IRepositoryFactory repositoryFactory;

        public MicrosoftGraphTokenProvider() : this(new RepositoryFactory())
        {
        }

        public MicrosoftGraphTokenProvider(IRepositoryFactory repositoryFactory)
        {
            this.repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        }

        public MicrosoftGraphToken GetToken(string connectionString, int connectionId, string key, string instanceId)
        {
            var entry = repositoryFactory.BuildAuthDataRepository(connectionString, instanceId).Get(connectionId, key);
            return string.IsNullOrEmpty(entry?.Data) ? null : JsonConvert.DeserializeObject<MicrosoftGraphToken>(entry.Data);
        }

        /// <summary>
        /// The token kept in the configuration's token cache under the key; the platform kind
        /// tells only which side the configuration's settings describe, the cache is the same.
        /// </summary>
        public MicrosoftGraphOAuthCache GetToken(Configuration configuration, PlatformType platformType, string key)
        {
            return MicrosoftGraphTokenHelper.GetToken(configuration, key);
        }

        public MicrosoftGraphOAuthCache GetToken(string jsonConfiguration, PlatformType platformType, string key)
        {
            var configuration = JsonConvert.DeserializeObject<Configuration>(jsonConfiguration);
            return GetToken(configuration, platformType, key);
        }

        public void SaveToken(Configuration configuration, string tokenIdentifier, MicrosoftGraphToken tokenData)
        {
            MicrosoftGraphTokenHelper.OAuth2TokenSave(configuration, tokenIdentifier, tokenData);
        }

        public void SaveTokenForConnection(int connectionId, string connectionString, string instanceId, string key, MicrosoftGraphToken token)
        {
            repositoryFactory.BuildAuthDataRepository(connectionString, instanceId).InsertOrUpdate(new AuthDataEntry
            {
                ConnectionId = connectionId,
                Identifier = key,
                Data = JsonConvert.SerializeObject(token)
            });
        }

        public string ValidateDelegatedScopes(string scope, HashSet<string> requiredScopes)
        {
            return MicrosoftGraphTokenHelper.ValidateDelegatedScopes(scope, requiredScopes);
        }
    }
}
