/// <summary>
/// The name ConfigurationUtils calls the hidden-string lookup by. It hands on to StringDecoder,
/// which decodes nothing in this tree: every id gives no plain text.
/// </summary>
internal static class d
{
    internal static string gj(int id)
    {
        return StringDecoder.GetString(id);
    }
}
