namespace mireza.Migration.Pst
{
    /// <summary>
    /// The name PstMailExporter uses (through `using G = ...G;`) for the hidden-string table: it
    /// hands each id on to StringDecoder.GetString, which holds no plain text.
    /// </summary>
    internal static class G
    {
        internal static string _(int id)
        {
            return StringDecoder.GetString(id);
        }
    }
}
