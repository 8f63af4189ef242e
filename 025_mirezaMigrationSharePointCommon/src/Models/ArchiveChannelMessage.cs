/*
 * System.Text.Json shapes for a message whose body object carries contentType and content strings.
 */
using System.Text.Json.Serialization;

namespace mireza.Migration.SharePoint.Common.Models
{
    public class ArchiveChannelMessage
    {
        public class Message
        {
            [JsonPropertyName("body")]
            public Body Body { get; set; }
        }

        public class Body
        {
            [JsonPropertyName("contentType")]
            public string ContentType { get; set; }

            [JsonPropertyName("content")]
            public string Content { get; set; }
        }
    }
}
