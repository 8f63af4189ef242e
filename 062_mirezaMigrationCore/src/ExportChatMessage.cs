namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum ExportChatMessage
    {
        Document,
        Email,
        EmailDocument,
        Exclude,
        ExportAll,
        FilesAndMessages,
        FilesOnly,
        HtmlBodyOnly,
        PrivateOnly,
        PublicOnly,
        ThreadedEmail
    }
}
