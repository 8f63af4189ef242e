/// <summary>
/// Hidden-string accessor that the message dialog calls and that this tree lacks. The hidden
/// strings and their decoding are not part of this tree, so nothing here decodes: every id gives
/// an empty string, never plain text.
/// </summary>
internal static class StringPool
{
    internal static string GetString(int id)
    {
        return string.Empty;
    }
}
