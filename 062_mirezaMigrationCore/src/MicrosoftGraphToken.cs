using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// The Graph token response. The time fields are kept as strings exactly as they are received.
    /// </summary>
    public class MicrosoftGraphToken : TokenBase
    {
        public MicrosoftGraphToken() { }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("ext_expires_in")]
        public string ExtExpiresIn { get; set; }

        /// <summary>
        /// ExpiresOn - The timespan when the access token expires. The date is represented as the number of seconds from 1970-01-01T0:0:0Z UTC until the expiration time. This value is used to determine the lifetime of cached tokens.
        /// </summary>
        [JsonProperty("expires_on")]
        public string ExpiresOn { get; set; }

        /// <summary>
        /// NotBefore - The timespan when the access token takes effect, and can be represented in the same format as expires_on
        /// </summary>
        [JsonProperty("not_before")]
        public string NotBefore { get; set; }

        /// <summary>
        /// Resource - The resource the access token was requested for, which matches the resource in the request
        /// </summary>
        [JsonProperty("resource")]
        public string Resource { get; set; }

        /// <summary>
        /// IdToken - Note: When receiving an id_token, the claims in the token need to be validated.
        /// </summary>
        [JsonProperty("id_token")]
        public string IdToken { get; set; }
    }
}
