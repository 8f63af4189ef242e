namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum DocumentCollectionType
    {
        None,
        All,
        AllFolders,
        Any,
        Central,
        CollectionPerUser,
        Default,
        Document,
        Folder,
        FolderName,
        MyFiles,
        PerUser,
        PerUserCentral,
        Appointment,
        Both,
        CategorizeDirectories,
        ConsolidatedList,
        FolderHierarchy,
        OneDirectoryPerDoc,
        Task,
        SingleDirectory
    }
}
