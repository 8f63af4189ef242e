/// <summary>
/// Hidden-string accessor that several parts call and that this tree lacks. The hidden strings
/// and their decoding are not part of this tree, so nothing here decodes: every id gives an empty
/// string, never plain text.
/// </summary>
internal static class StringLookup
{
    internal static string GetString(int id)
    {
        return string.Empty;
    }

    /// <summary>
    /// The other names callers use for GetString.
    /// </summary>
    internal static string Get(int id) => GetString(id);

    internal static string bpk(int id) => GetString(id);

    internal static string bgo(int id) => GetString(id);

    internal static string yu(int id) => GetString(id);
}
