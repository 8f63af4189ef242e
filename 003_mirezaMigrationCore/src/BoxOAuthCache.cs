/*
 * Stores an OAuth token set for one user, keyed by email, through the InternalBase storage. The
 * JSON names match the OAuth 2 token response fields. Locker has no JsonProperty, so it serialises
 * under its own name.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class BoxOAuthCache : InternalBase
    {
        #region Construction

        /// <summary>
        /// The user's email becomes the storage id, so each user has one cache entry.
        /// </summary>
        public BoxOAuthCache(Configuration configuration, string userEmail) : base(configuration, nameof(BoxOAuthCache))
        {
            _id = userEmail;
        }

        public BoxOAuthCache()
        { }
        #endregion


        #region Public members
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Refresh Token.
        /// </summary>
        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }

        public string Locker { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Delegates to the base Save, always passing true.
        /// </summary>
        public override bool Save()
        {
            return base.Save(true);
        }

        /// <summary>
        /// Does nothing when _dbAccess is null.
        /// </summary>
        public void Clear()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
        #endregion
    }
}
