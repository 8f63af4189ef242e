/*
 * Holds one Microsoft Graph OAuth token as a persisted InternalBase record. Its JSON names follow
 * the OAuth token response fields access_token, refresh_token, expires_in, scope and token_type.
 * The record is identified by a lowercased Id, which GetAccessTokenName returns.
 * MicrosoftGraphTokenHelper fills the record from a token and saves it, or loads it back by that
 * Id.
 */
using Newtonsoft.Json;

using System;

using mireza.Common;

namespace mireza.Migration.Core
{
    public class MicrosoftGraphOAuthCache : InternalBase
    {
        [JsonProperty(PropertyName = "access_token")]
        [LongText(true)]
        public string AccessToken
        {
            get { return accessToken; }
            set
            {
                accessToken = value;
            }
        }

        [JsonProperty(PropertyName = "refresh_token")]
        [LongText(true)]
        public string RefreshToken
        {
            get { return refreshToken; }
            set
            {
                refreshToken = value;
            }
        }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn
        {
            get { return expiresIn; }
            set
            {
                expiresIn = value;
            }
        }
        /// <summary>
        /// Locker has no JsonProperty attribute, so Json.NET serializes it under its member name.
        /// MicrosoftGraphTokenHelper sets it to a new GUID on every save.
        /// </summary>
        public string Locker
        {
            get { return locker; }
            set
            {
                locker = value;
            }

        }
        [JsonProperty("scope")]
        public string Scope
        {
            get { return scope; }
            set { scope = value; }
        }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get => tokenType; set => tokenType = value; }


        public MicrosoftGraphOAuthCache(Configuration configuration, string tokenIdentifier) : base(configuration, "", null)
        {
            // Lowercasing makes identifiers that differ only in case, such as "Admin" and "admin",
            // refer to the same record. A null identifier stays null.
            this.Id = tokenIdentifier?.ToLower();
        }

        /// <summary>
        /// For SDK
        /// </summary>
        public MicrosoftGraphOAuthCache()
        {
        }

        private int expiresIn;
        private string scope;
        private string refreshToken;
        private string accessToken;
        private string tokenType;
        private string locker;
        public override bool Save()
        {
            return base.Save(true);
        }

        /// <summary>
        /// The identifier that this token is stored under.
        /// </summary>
        public string GetAccessTokenName()
        {
            return Id;
        }

        public void Clear()
        {
            // When no data access object is attached, this returns without doing anything.
            _dbAccess?.Clear();
        }

    }
}
