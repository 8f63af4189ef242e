// Stand-in for WebApi.Hal: the "application/hal+json" formatter. It writes a Representation as its
// JSON properties plus "_links" (grouped by relation) and writes nested representations the same way.
using System;
using System.Collections;
using System.Linq;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi.Hal
{
    public class JsonHalMediaTypeFormatter : JsonMediaTypeFormatter
    {
        public JsonHalMediaTypeFormatter()
        {
            SupportedMediaTypes.Clear();
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/hal+json"));
            SerializerSettings.Converters.Add(new HalConverter());
        }

        public override bool CanWriteType(Type type) => typeof(Representation).IsAssignableFrom(type) || base.CanWriteType(type);

        private sealed class HalConverter : JsonConverter
        {
            public override bool CanRead => false;

            public override bool CanConvert(Type objectType) => typeof(Representation).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                => throw new NotSupportedException("HAL resources are written only.");

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var representation = (Representation)value;
                var links = representation.BuildLinks();

                writer.WriteStartObject();
                if (links.Count > 0)
                {
                    writer.WritePropertyName("_links");
                    writer.WriteStartObject();
                    foreach (var group in links.Where(l => l != null).GroupBy(l => l.Rel ?? string.Empty))
                    {
                        writer.WritePropertyName(group.Key);
                        var items = group.ToList();
                        if (items.Count > 1 || group.Key == "curies") writer.WriteStartArray();
                        foreach (var link in items)
                        {
                            writer.WriteStartObject();
                            writer.WritePropertyName("href");
                            writer.WriteValue(link.Href);
                            if (link.IsTemplated) { writer.WritePropertyName("templated"); writer.WriteValue(true); }
                            if (link.Name != null) { writer.WritePropertyName("name"); writer.WriteValue(link.Name); }
                            if (link.Title != null) { writer.WritePropertyName("title"); writer.WriteValue(link.Title); }
                            writer.WriteEndObject();
                        }
                        if (items.Count > 1 || group.Key == "curies") writer.WriteEndArray();
                    }
                    writer.WriteEndObject();
                }

                var contract = (Newtonsoft.Json.Serialization.JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
                foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
                {
                    var propertyValue = property.ValueProvider.GetValue(value);
                    if (propertyValue == null && serializer.NullValueHandling == NullValueHandling.Ignore) continue;
                    writer.WritePropertyName(property.PropertyName);
                    serializer.Serialize(writer, propertyValue);
                }
                writer.WriteEndObject();
            }
        }
    }
}
