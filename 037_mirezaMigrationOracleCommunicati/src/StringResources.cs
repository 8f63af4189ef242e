namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// The name the Oracle Communications exporters use for the hidden-string table: each id is
    /// handed on to StringDecoder.GetString, which holds no plain text.
    /// </summary>
    internal static class StringResources
    {
        internal static string GetText(int id)
        {
            return StringDecoder.GetString(id);
        }
    }
}
