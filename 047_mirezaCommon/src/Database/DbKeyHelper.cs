namespace mireza.Common.Database
{
    /// <summary>
    /// The key the encrypted SQLite databases of this machine are opened with.
    /// </summary>
    public static class DbKeyHelper
    {
        public static string GetKey()
        {
            return EncryptionHelper.GetOrCreateSqliteEncryptionKey();
        }
    }
}
