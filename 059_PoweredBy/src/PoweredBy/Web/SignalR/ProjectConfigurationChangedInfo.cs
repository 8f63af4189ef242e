/*
 * Payload holding one configuration id, serialized by Json.NET under the name configurationId. The
 * empty constructor leaves it null for deserializers to fill.
 */
using Newtonsoft.Json;

namespace PoweredBy.Web.SignalR
{
    public class ProjectConfigurationChangedInfo
    {
        public ProjectConfigurationChangedInfo()
        {
            
        }

        public ProjectConfigurationChangedInfo(string configurationId)
        {
            this.ConfigurationId = configurationId;
        }

        [JsonProperty("configurationId")]
        public string ConfigurationId { get; set; }
    }
}
