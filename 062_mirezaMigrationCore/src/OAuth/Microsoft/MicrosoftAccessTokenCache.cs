/*
 * Two token holders. MicrosoftAccessTokenCache derives from InternalBase and is built from the
 * configuration, its own class name and an optional database access; it stores a token, an
 * optional expiry and a token type, with the token marked as long text. MicrosoftAccessTokenData
 * is a plain holder with a required expiry and a key.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core.OAuth.Microsoft
{
    public class MicrosoftAccessTokenCache : InternalBase
    {
        private string _accessToken;
        private DateTime? _expiredAtUTC;
        private MicrosoftAccessTokenType _tokenType;

        public MicrosoftAccessTokenCache(Configuration configuration, IDbAccess dbAccess = null) : base(configuration, nameof(MicrosoftAccessTokenCache), dbAccess)
        {
        }

        [LongText(longText: true)]
        public string AccessToken { get => _accessToken; set => _accessToken = value; }

        /// <summary>
        /// Nullable, so a cached entry can exist without a known expiry.
        /// </summary>
        public DateTime? ExpiredAtUtc { get => _expiredAtUTC; set => _expiredAtUTC = value; }

        public MicrosoftAccessTokenType TokenType { get => _tokenType; set => _tokenType = value; }
    }

    public class MicrosoftAccessTokenData
    {
        private string _accessToken;
        private DateTime _expiredAtUTC;
        private string _Key;

        public MicrosoftAccessTokenData()
        {
        }

        public string AccessToken { get => _accessToken; set => _accessToken = value; }

        /// <summary>
        /// Not nullable, unlike the cache's expiry, so an unset value reads as DateTime's default.
        /// </summary>
        public DateTime ExpiredAtUtc { get => _expiredAtUTC; set => _expiredAtUTC = value; }

        public string Key { get => _Key; set => _Key = value; }
    }
}
