/*
 * Holds a token reply as read by Newtonsoft.Json, mapping the JSON keys access_token and
 * refresh_token onto AccessToken and RefreshToken. Both start as empty strings, so an absent key
 * gives an empty value rather than null.
 */
namespace PoweredBy.Domain.AzureActiveDirectory.Models
{
    using Newtonsoft.Json;

    public class DeviceFlowTokenResponse
    {
        private string accessToken = string.Empty;
        private string refreshToken = string.Empty;

        public DeviceFlowTokenResponse()
        {
        }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken
        {
            get { return this.accessToken; }
            set { this.accessToken = value; }
        }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken
        {
            get { return this.refreshToken; }
            set { this.refreshToken = value; }
        }
    }
}
