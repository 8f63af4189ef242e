using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

/// <summary>
/// Turns an object's JSON-named properties into request text.
/// </summary>
internal static class ObjectExtensions
{
    /// <summary>
    /// "name=value" pairs joined by '&amp;' for every property of obj that has a value, names taken
    /// from JsonProperty (else the property name) and both parts URL-encoded; prefix comes first
    /// when the result is not empty.
    /// </summary>
    public static string ToQueryString(object obj, string prefix)
    {
        if (obj == null)
            return string.Empty;
        var pairs = new List<string>();
        foreach (var property in JsonProperties(obj.GetType()))
        {
            var value = property.GetValue(obj, null);
            if (value == null)
                continue;
            var text = value is IFormattable formattable
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : value.ToString();
            pairs.Add(Uri.EscapeDataString(JsonName(property)) + "=" + Uri.EscapeDataString(text));
        }
        return pairs.Count == 0 ? string.Empty : (prefix ?? string.Empty) + string.Join("&", pairs);
    }

    /// <summary>
    /// The JSON names of obj's properties joined by separator.
    /// </summary>
    public static string GetJsonKeys(object obj, string separator)
    {
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));
        return string.Join(separator ?? string.Empty, JsonKeysOf(obj.GetType()));
    }

    internal static IEnumerable<string> JsonKeysOf(Type type)
    {
        return JsonProperties(type).Select(JsonName).Distinct();
    }

    private static IEnumerable<PropertyInfo> JsonProperties(Type type)
    {
        return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                        && p.GetCustomAttribute<JsonIgnoreAttribute>() == null);
    }

    private static string JsonName(PropertyInfo property)
    {
        var attribute = property.GetCustomAttribute<JsonPropertyAttribute>();
        return string.IsNullOrEmpty(attribute?.PropertyName) ? property.Name : attribute.PropertyName;
    }
}
