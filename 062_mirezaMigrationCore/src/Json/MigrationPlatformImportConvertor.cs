using mireza.Migration.Core.Json;
using System;
using mireza.Migration.Core;
using Newtonsoft.Json;

namespace mireza.Migration.Core.Json
{
    /// <summary>
    /// JSON convertor for MigrationPlatformImport enum class.
    /// </summary>
    public class MigrationPlatformImportConvertor : JsonConverter
    {
        public MigrationPlatformImportConvertor() : base() { }

        /// <summary>
        /// Writes JSON for MigrationPlatformImport object.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
            {
                // Guards against the converter being attached to a property of another type.
                if (false == this.CanConvert(value.GetType()))
                {
                    throw new JsonWriterException(string.Format("Cannot convert object of Type {0} with JsonConvertor for MigrationPlatformImport", value.GetType()));
                }
                // Format "f" writes the enum name. Combined flag values are written as names
                // joined by commas. A null value writes nothing.
                writer.WriteValue(((MigrationPlatformImport)value).ToString("f"));
            }
        }

        /// <summary>
        /// Reads JSON into MigrationPlatformImport enum class
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override Object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Assumes a non-null token value. A JSON null here throws.
            var enumText = reader.Value.ToString();
            MigrationPlatformImport platformImport;
            if (!Enum.TryParse<MigrationPlatformImport>(enumText, out platformImport))
            {
                // Any text that does not parse falls back to Office365 instead of failing
                // deserialization. Numeric strings still parse as enum values.
                platformImport = MigrationPlatformImport.Office365;
            }
            return platformImport;
        }

        /// <summary>
        /// Determines whether this convertor can handle given object.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            // Enum types are sealed, so in practice only MigrationPlatformImport itself matches.
            return typeof(MigrationPlatformImport).IsAssignableFrom(objectType);
        }
    }
}
