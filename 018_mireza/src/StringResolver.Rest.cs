/// <summary>
/// Members of the hidden-string accessor StringResolver that callers use and this tree lacks. The
/// strings and their decoding are not part of this tree, so nothing here decodes: every id gives
/// an empty string, never plain text.
/// </summary>
internal static partial class StringResolver
{
    internal static string Resolve(int id) => string.Empty;

    internal static string aek(int id) => string.Empty;
}
