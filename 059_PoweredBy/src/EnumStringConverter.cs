/*
 * Json.NET converter for enum types. It writes an enum as its numeric value in string form and
 * reads it back with Enum.Parse, unwrapping Nullable<T> first.
 */
using MelveVia.Grpc.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;
using System.Globalization;

internal sealed class EnumStringConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // An enum whose value is 3 is written as the JSON string "3", not the number 3.
        writer.WriteValue(((int)value).ToString(CultureInfo.InvariantCulture));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (IsNullableType(objectType))
        {
            var type = new NullableConverter(objectType);
            // For a nullable enum type, parsing targets the underlying enum type.
            objectType = type.UnderlyingType;
        }

        try
        {
            // Enum.Parse accepts either a member name or a numeric string, so both "3" and a name
            // round-trip. Any failure, including a null token value, returns null.
            return Enum.Parse(objectType, reader.Value.ToString());
        }
        catch (Exception)
        {
            return null;
        }

    }

    public override bool CanConvert(Type objectType) => objectType.IsEnum;

    private static bool IsNullableType(Type t)
    {
        return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
}
