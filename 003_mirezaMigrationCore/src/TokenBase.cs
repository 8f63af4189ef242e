/*
 * Maps the snake_case fields of an OAuth 2.0 token response onto properties for Json.NET
 * deserialization.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class TokenBase
    {
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
