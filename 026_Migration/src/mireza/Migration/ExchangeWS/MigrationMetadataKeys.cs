namespace mireza.Migration.ExchangeWS
{
    /// <summary>Names of the metadata columns under which migration records are stored and looked up.</summary>
    internal static class MigrationMetadataKeys
    {
        public const string UserId = "UserId";
        public const string ContactFolderId = "ContactFolderId";
    }
}
