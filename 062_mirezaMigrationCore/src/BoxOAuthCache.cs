/*
 * Persisted Box OAuth token for one user, stored through InternalBase in the auth cache database
 * with the user's email as row id. The JSON names follow the standard OAuth2 token response
 * fields, and ExpiresIn is a lifetime in seconds.
 */
using mireza.Common;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class BoxOAuthCache : InternalBase
    {
        private string _accessToken;
        /// <summary>
        /// Defaults to an empty string, so RefreshToken does not read back as null unless null is
        /// assigned.
        /// </summary>
        private string _refeshToken = string.Empty;
        private int _expiresIn;
        private string _locker;
        private string _tokeType;

        public BoxOAuthCache(Configuration configuration, string userEmail) :
            base(configuration, FileNames.OAUTH_COACH_INTERNAL_DB_V2_NAME)
        {
            Id = userEmail;
        }

        public BoxOAuthCache()
        {
        }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken
        {
            get { return _refeshToken; }
            set { _refeshToken = value; }
        }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn
        {
            get { return _expiresIn; }
            set { _expiresIn = value; }
        }

        /// <summary>
        /// Locker has no JsonProperty attribute, so Newtonsoft serializes it under its own property
        /// name.
        /// </summary>
        public string Locker
        {
            get { return _locker; }
            set { _locker = value; }
        }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get { return _tokeType; } set { _tokeType = value; } }

        public override bool Save()
        {
            // Save always goes through the base overload with true.
            return base.Save(true);
        }

        public void Clear()
        {
            // When _dbAccess is null, Clear does nothing.
            if (_dbAccess != null)
                _dbAccess.Clear();
        }
    }
}
