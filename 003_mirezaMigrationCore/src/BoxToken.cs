/*
 * Holds the form fields of an OAuth 2 token request for the refresh flow. JsonProperty maps each
 * property to the standard parameter name, such as grant_type and client_secret.
 */
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Core
{
    public class BoxToken
    {
        #region ------------------------- Public properties ---------------------------

        [JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }

        /// <summary>
        /// Client Secret used to request the token with.
        /// </summary>
        [JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }
        #endregion
    }
}
