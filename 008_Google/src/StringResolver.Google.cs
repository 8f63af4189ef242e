/// <summary>
/// GetString of the hidden-string accessor StringResolver, which the older Google files (and 052)
/// call. The hidden strings and their decoding are not part of this tree (StringResolver.cs stays out
/// of the build), so nothing here decodes: every id gives an empty string, never plain text.
/// </summary>
internal static partial class StringResolver
{
    internal static string GetString(int id) => string.Empty;
}
