/*
 * Newtonsoft JSON converter that writes a MigrationPlatformImport as its enum name and reads it
 * back, falling back to Office365 when the text does not parse.
 */
namespace mireza.Migration.Core.Json
{
    using Newtonsoft.Json;
    using System;

    public class MigrationPlatformImportConvertor : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
            {
                if (!CanConvert(value.GetType()))
                { throw new JsonWriterException(string.Format("Unsupported type: {0}", value.GetType())); }
                // The "g" format gives the member name, or the number for a value with no named
                // member.
                writer.WriteValue(((MigrationPlatformImport)value).ToString("g"));
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            MigrationPlatformImport platform;
            // Enum.TryParse accepts member names and numeric strings and is case-sensitive, so
            // "office365" or "Foo" both become Office365.
            if (!Enum.TryParse<MigrationPlatformImport>(reader.Value.ToString(), out platform))
            {
                platform = MigrationPlatformImport.Office365;
            }
            return platform;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(MigrationPlatformImport).IsAssignableFrom(objectType);
        }
    }
}
