namespace PoweredBy.Common
{
    /// <summary>
    /// This part's accessor of hidden strings (each part had its own). Its resources are not in the
    /// repository, so it gives no text.
    /// </summary>
    internal static class ResourceStrings
    {
        internal static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
