namespace mireza.Migration.Google
{
    /// <summary>
    /// File extensions of the mail files in Vault and Takeout exports, lowercase with the dot
    /// (compared with Path.GetExtension(...).ToLower()).
    /// </summary>
    public static class FileExtension
    {
        public const string PST = ".pst";
        public const string MBOX = ".mbox";
        public const string EML = ".eml";
    }
}
