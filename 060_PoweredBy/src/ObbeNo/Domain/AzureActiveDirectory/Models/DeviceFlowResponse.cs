/*
 * Holds the reply to a device-flow start request as read by Newtonsoft.Json. The JSON keys
 * user_code and device_code map onto UserCode and DeviceCode through JsonProperty, while Message
 * and UrlDeviceFlow carry no attribute and bind by their property names.
 */
namespace PoweredBy.Domain.AzureActiveDirectory.Models
{
    using Newtonsoft.Json;

    public class DeviceFlowResponse
    {
        /// <summary>
        /// Every field starts as an empty string, so a reply that lacks a key leaves that property
        /// empty rather than null.
        /// </summary>
        private string userCode = string.Empty;
        private string deviceCode = string.Empty;
        private string message = string.Empty;
        private string urlDeviceFlow = string.Empty;

        public DeviceFlowResponse()
        {
        }

        [JsonProperty(PropertyName = "user_code")]
        public string UserCode
        {
            get { return this.userCode; }
            set { this.userCode = value; }
        }
        
        [JsonProperty(PropertyName = "device_code")]
        public string DeviceCode
        {
            get { return this.deviceCode; }
            set { this.deviceCode = value; }
        }
        
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
        
        public string UrlDeviceFlow
        {
            get { return this.urlDeviceFlow; }
            set { this.urlDeviceFlow = value; }
        }
    }
}
