/*
 * JSON shapes for a Graph error body: an envelope whose "error" object has a code and a message,
 * where the message is localized text with "lang" and "value".
 */
using Newtonsoft.Json;

internal sealed class GraphErrorModels
{
    public GraphErrorModels()
    {
    }

    public sealed class ErrorEnvelope
    {
        [JsonProperty("error")]
        public ErrorDetail Error { get; set; }
    }

    public sealed class LocalizedText
    {
        [JsonProperty("lang")]
        public string Language { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public sealed class ErrorDetail
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public LocalizedText Message { get; set; }
    }
}
