/*
 * Extends the Chat API Space model with spaceType, spaceHistoryState, importMode and createTime
 * fields, which Newtonsoft serializes under those names.
 */
using Google.Apis.Requests.Parameters;
using Newtonsoft.Json;

namespace mireza.Migration.Google.Models
{
    public class GoogleSpace : global::Google.Apis.HangoutsChat.v1.Data.Space
    {
        [JsonProperty("spaceType")]
        public string SpaceType { get; set; }

        [JsonProperty("spaceHistoryState")]
        public string SpaceHistoryState { get; set; }

        [JsonProperty("importMode")]
        public bool ImportMode { get; set; }

        [JsonProperty("createTime")]
        public string CreateTime { get; set; }
    }
}
