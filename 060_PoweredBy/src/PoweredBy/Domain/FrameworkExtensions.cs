namespace PoweredBy;

/// <summary>
/// .NET Core members that net48 lacks (Dictionary.TryAdd, GetValueOrDefault, KeyValuePair
/// deconstruction, Path.GetRelativePath), for the PoweredBy code written against them.
/// </summary>
internal static class FrameworkExtensions
{
    /// <summary>
    /// Adds the entry unless the key is already there; true when it was added.
    /// </summary>
    public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
        {
            return false;
        }

        dictionary.Add(key, value);
        return true;
    }

    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }

    /// <summary>
    /// The value of the key, or defaultValue when the key is not there.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
    {
        return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
    }

    /// <summary>
    /// Path.GetRelativePath for net48: the path relative to the folder ("." for the folder
    /// itself, ".." segments for paths above it, the full path on another root).
    /// </summary>
    public static string GetRelativePath(string relativeTo, string path)
    {
        string fullBase = Path.GetFullPath(relativeTo);
        string fullPath = Path.GetFullPath(path);
        if (!string.Equals(Path.GetPathRoot(fullBase), Path.GetPathRoot(fullPath), StringComparison.OrdinalIgnoreCase))
        {
            return fullPath;
        }

        var baseUri = new Uri(fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) ? fullBase : fullBase + Path.DirectorySeparatorChar);
        string relative = Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(fullPath)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        return string.IsNullOrEmpty(relative) ? "." : relative;
    }
}
