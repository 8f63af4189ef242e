/// <summary>
/// The missing half of StringDecoder, written for the build. The hidden strings and their
/// decoding are not part of this tree, so nothing here decodes: every id gives an empty string,
/// never plain text, and nothing is cached for it.
/// </summary>
internal static partial class StringDecoder
{
    /// <summary>
    /// Called by GetString for an id not in the cache; the flag asked for caching the result.
    /// </summary>
    private static string DecodeString(int id, bool cache)
    {
        return string.Empty;
    }

    /// <summary>
    /// The name other callers use for GetString.
    /// </summary>
    internal static string alt(int id)
    {
        return GetString(id);
    }

    /// <summary>
    /// The name other callers use for GetString.
    /// </summary>
    internal static string Resolve(int id)
    {
        return GetString(id);
    }
}
