/// <summary>
/// The hidden-string accessor StringLoader that the test connections call and this tree lacks. The
/// strings and their decoding are not part of this tree, so nothing here decodes: every id gives
/// an empty string, never plain text.
/// </summary>
internal static partial class StringLoader
{
    internal static string GetString(int id) => string.Empty;
}
