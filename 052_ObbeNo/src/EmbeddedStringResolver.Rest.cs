/// <summary>
/// What the callers of the hidden-string accessor EmbeddedStringResolver use, while
/// EmbeddedStringResolver.cs (its decoding) stays out of the build. The strings and their decoding
/// are not part of this tree, so nothing here decodes: every id gives an empty string, never plain
/// text.
/// </summary>
internal static partial class EmbeddedStringResolver
{
    internal static string GetString(int id) => string.Empty;
}
