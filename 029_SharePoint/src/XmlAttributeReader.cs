/*
 * Converts an XML attribute's trimmed text to the requested type using invariant culture, and
 * returns the type's default value when the attribute is null or empty.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;

internal sealed class XmlAttributeReader
{
    internal static T ReadAttributeValue<T>(XAttribute attribute)
    {
        T value = default(T);
        Type targetType = typeof(T);

        if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
        {
            // Convert.ChangeType cannot target Nullable<T> directly, so for int? the text is
            // converted to int and the boxed result is cast back to int?.
            if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                NullableConverter nullableConverter = new NullableConverter(targetType);
                targetType = nullableConverter.UnderlyingType;
            }

            value = (T)Convert.ChangeType(attribute.Value.Trim(), targetType, System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
    }
}
