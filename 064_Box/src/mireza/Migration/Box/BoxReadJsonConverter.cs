/*
 * Lets Json.NET read polymorphic Box items: each JSON object whose target type is BoxItem is
 * loaded whole, its "type" field picks the concrete subclass, and the object is then deserialized
 * into that subclass with the same serializer and settings.
 */
using mireza.Migration.Box.Models;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mireza.Migration.Box
{
    public class BoxReadJsonConverter : JsonConverter
    {
        public BoxReadJsonConverter()
        {
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(BoxItem);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            switch (jo["type"].Value<string>())
            {
                case "folder":
                    return jo.ToObject<BoxFolder>(serializer);

                case "file":
                    return jo.ToObject<BoxFile>(serializer);

                case "web_link":
                    return jo.ToObject<BoxWebLink>(serializer);
            }
            // Any other type value falls back to a plain BoxItem, reusing the existing instance
            // when there is one or else creating one, non-public constructor allowed.
            var item = existingValue as BoxItem ?? (BoxItem)Activator.CreateInstance(typeof(BoxItem), true);
            serializer.Populate(jo.CreateReader(), item);
            return item;
        }

        /// <summary>
        /// Returning false makes Json.NET serialize BoxItem normally, so WriteJson is not called.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
