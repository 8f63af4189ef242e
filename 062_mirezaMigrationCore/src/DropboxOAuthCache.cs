/*
 * Stores one user's Dropbox OAuth token data as an InternalBase record whose Id is the user's
 * email. The JsonProperty names follow the snake_case fields of an OAuth token response, so a
 * response can be deserialized straight into it. Save always forwards true to the base save, and
 * Clear empties the attached store.
 */
using mireza.Common;

using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class DropboxOAuthCache : InternalBase
    {
        /// <summary>
        /// Setting Id to the email is what lets DropboxDatabaseHelper load and save one token per
        /// user.
        /// </summary>
        public DropboxOAuthCache(Configuration configuration, string userEmail) : base(configuration, userEmail)
        {
            Id = userEmail;
        }

        public DropboxOAuthCache()
        { }

        /// <summary>
        /// The string fields start empty rather than null, so reads before loading give "".
        /// </summary>
        private string _accessToken = string.Empty;

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken
        {
            get => _accessToken;
            set => _accessToken = value;
        }


        private string _teamId = string.Empty;

        [JsonProperty(PropertyName = "team_id")]
        public string TeamId
        {
            get => _teamId;
            set => _teamId = value;
        }

        private string _refreshToken = string.Empty;

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken
        {
            get => _refreshToken;
            set => _refreshToken = value;
        }


        private int _expiresIn;

        /// <summary>
        /// Lifetime in seconds as given by the token response, not an absolute expiry time.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn
        {
            get => _expiresIn;
            set => _expiresIn = value;
        }

        private string _tokenType = string.Empty;


        [JsonProperty(PropertyName = "token_type")]
        public string TokenType
        {
            get => _tokenType;
            set => _tokenType = value;
        }

        public override bool Save()
        {
            return base.Save(true);
        }

        public void Clear()
        {
            // Does nothing when no database access is attached, for example on an instance built
            // with the parameterless constructor.
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
    }
}
