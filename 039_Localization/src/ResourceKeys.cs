/// <summary>
/// The missing key table that this part's generated resource accessors (LocalizedStrings,
/// ResourceStrings2, Resources2, Resources3) read their resource names and keys through. The
/// keys are hidden strings that are not part of this tree, so nothing here decodes: every id
/// gives an empty string, never plain text.
/// </summary>
internal static class ResourceKeys
{
    internal static string hy(int id)
    {
        return string.Empty;
    }
}
