using mireza.Common;
using Newtonsoft.Json;

namespace PoweredBy.Domain.Json
{
    /// <summary>
    /// Json.NET converter for free-text string fields: HTML tags are stripped from the value when it
    /// is read and when it is written, as SystemTextJsonSanitizeConverter does for System.Text.Json.
    /// </summary>
    public class SanitizeJsonConvertor : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var value = reader.Value?.ToString();
            return value?.StripHtml();
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.StripHtml());
        }
    }
}
