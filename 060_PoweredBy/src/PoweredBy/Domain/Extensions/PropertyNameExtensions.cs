using System.Reflection;

namespace PoweredBy.Domain;

/// <summary>
/// Looks a property of T up by its name (e.g. "ExportGoogleJsonPath".GetPropertyInfo&lt;Configuration&gt;()).
/// </summary>
public static class PropertyNameExtensions
{
    /// <summary>
    /// The public instance property of T with exactly this name; throws ArgumentException when T
    /// has none, so a wrong key fails where it is used.
    /// </summary>
    public static PropertyInfo GetPropertyInfo<T>(this string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            throw new ArgumentNullException(nameof(propertyName));
        }

        return typeof(T).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
            ?? throw new ArgumentException($"{typeof(T).Name} has no property '{propertyName}'.", nameof(propertyName));
    }
}
