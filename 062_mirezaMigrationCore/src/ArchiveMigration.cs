namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum ArchiveMigration
    {
        None,
        ARCHIVE_ONLY,
        All,
        Archive,
        BOTH,
        Both,
        Disabled,
        Ignore,
        ListedArchives,
        NORMAL,
        OnlyArchive,
        UserArchives
    }
}
