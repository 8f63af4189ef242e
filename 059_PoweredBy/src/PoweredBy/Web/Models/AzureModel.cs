/*
 * Holds the two replies of a device-code sign-in flow, and Newtonsoft.Json maps the snake_case
 * JSON keys onto these properties.
 */
using Newtonsoft.Json;

namespace PoweredBy.Web.Models
{
    public class DeviceFlowResponse
    {
        [JsonProperty(PropertyName = "user_code")]
        public string UserCode { get; set; }
        [JsonProperty(PropertyName = "device_code")]
        public string DeviceCode { get; set; }
        /// <summary>
        /// Message and UrlDeviceFlow have no JsonProperty attribute, so they match JSON keys by
        /// their own names.
        /// </summary>
        public string Message { get; set; }
        public string UrlDeviceFlow { get; set; }
    }

    public class DeviceFlowTokenResponse
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
