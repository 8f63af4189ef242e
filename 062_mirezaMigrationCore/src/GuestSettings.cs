/*
 * Guest channel permissions serialized by System.Text.Json under camelCase names; each flag is
 * null when absent.
 */
using System.Text.Json.Serialization;

namespace mireza.Migration.Core
{
    public class GuestSettings
    {
        [JsonPropertyName("allowCreateUpdateChannels")]
        public bool? AllowCreateUpdateChannels { get; set; }

        [JsonPropertyName("allowDeleteChannels")]
        public bool? AllowDeleteChannels { get; set; }
    }
}
