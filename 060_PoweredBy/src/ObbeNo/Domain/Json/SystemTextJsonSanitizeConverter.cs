/*
 * Strips HTML tags from every string the serializer handles with this converter, both when reading
 * JSON and when writing it.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using mireza.Common;

namespace PoweredBy.Domain.Json
{
    public class SystemTextJsonSanitizeConverter : JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var value = reader.GetString();
            // A JSON null token stays null and is not passed to StripHtml.
            if (value == null) return null;

            // Strip HTML tags
            return value.StripHtml();
        }

        /// <summary>
        /// Writing also strips tags, so values that were stored before this converter was applied
        /// get cleaned on output.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            // Strip HTML tags on output
            writer.WriteStringValue(value != null ? value.StripHtml() : null);
        }
    }
}
