namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum FileSystemArchiveDestinationFolderType
    {
        AllSingleFolder,
        AutoBestCase,
        AutoBestCaseWithLabel,
        FolderPath,
        Label,
        SingleFolder
    }
}
