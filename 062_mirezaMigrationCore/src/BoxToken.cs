/*
 * Request body for a Box OAuth2 token call, serialized with the snake_case OAuth2 field names such
 * as grant_type and refresh_token. It holds data only and does no checks.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class BoxToken
    {
        private string _grantType;
        private string _refesh_token;
        private string _client_id;
        private string _client_secret;

        public BoxToken()
        {

        }

        [JsonProperty("grant_type")]
        public string GrantType { get { return _grantType; } set { _grantType = value; } }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get { return _refesh_token; } set { _refesh_token = value; } }

        [JsonProperty("client_id")]
        public string ClientId { get { return _client_id; } set { _client_id = value; } }

        [JsonProperty("client_secret")]
        public string ClientSecret { get { return _client_secret; } set { _client_secret = value; } }
    }
}
