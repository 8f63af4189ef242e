/*
 * Holds an error body returned by the Box API, with each snake_case JSON field mapped to a
 * property, and turns it back into JSON for log lines and exception messages.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box
{
    public class BoxError
    {
        [JsonProperty("error")]
        public string ErrorName { get; set; }

        [JsonProperty("error_description")]
        public string Description { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("help_url")]
        public string HelpUrl { get; set; }

        [JsonProperty("request_id")]
        public string RequestId { get; set; }

        /// <summary>
        /// Serializes with null fields dropped, so only the fields that were filled in on
        /// deserialization appear; an instance with every field null renders as {}.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }
    }
}
