using Newtonsoft.Json;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Create a new cache entry based on Microsoft Graph credentials
    /// </summary>
    public class MicrosoftGraphOAuthCache : InternalBase
    {
        private string accessToken;
        private string refreshToken;
        private int expiresIn;
        private string scope;
        private string tokenType;

        /// <summary>
        /// Create a new cache entry based on Microsoft Graph credentials
        /// </summary>
        /// <param name="configuration">Configuration setting on as to how to locate the auth cache DB</param>
        /// <param name="userEmail">User that is associated to the credentials.</param>
        public MicrosoftGraphOAuthCache(Configuration configuration, string userEmail) : base(configuration,nameof(MicrosoftGraphOAuthCache))
        {
            // The user email becomes the row key, so each email has at most one cached entry.
            _id = userEmail;
        }


        /// <summary>
        /// Microsoft Graph cache entry
        /// </summary>
        public MicrosoftGraphOAuthCache()
        {

        }

        /// <summary>
        /// Current Access Token string
        /// </summary>
        [JsonProperty(PropertyName = "access_token")]
        [LongText(true)]
        public string AccessToken
        {
            get { return accessToken; }
            set { accessToken = value; }
        }

        /// <summary>
        /// Refresh Token string
        /// </summary>
        [JsonProperty(PropertyName = "refresh_token")]
        [LongText(true)]
        public string RefreshToken
        {
            get { return refreshToken; }
            set { refreshToken = value; }
        }

        /// <summary>
        /// How long (in seconds) the access token is valid before needing to retrieve a new one
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn
        {
            get { return expiresIn; }
            set { expiresIn = value; }
        }

        /// <summary>
        /// Serializer/de-serializer convention
        /// </summary>
        public string Locker { get; set; }

        /// <summary>
        /// Microsoft tenant ID for calling graph throughs its tenant endpoints
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Api scopes
        /// </summary>
        [JsonProperty("scope")]
        public string Scope
        {
            get { return scope; }
            set { scope = value; }
        }

        /// <summary>
        /// Access token type, usually 'Bearer'
        /// </summary>
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType
        {
            get { return tokenType; }
            set { tokenType = value; }
        }

        /// <summary>
        /// Save Wrapper
        /// </summary>
        public override bool Save()
        {
            // The base overload is called with true. Its meaning is defined in InternalBase.
            return base.Save(true);
        }

        /// <summary>
        /// Clears all cache entries
        /// </summary>
        public void Clear()
        {
            // Clear does nothing on an instance built with the parameterless constructor when no
            // database access was set up.
            _dbAccess?.Clear();
        }

    }
}
