namespace mireza.Migration.Core
{
    /// <summary>
    /// The role that a stored platform connection plays in a project.
    /// </summary>
    public enum PlatformConnectionType
    {
        Export,
        Import,
        Source,
        Destination,
        SourceAndDestination,
        Target,
        EXPORT,
        IMPORT,
        SOURCE,
        MigrationSource,
        MigrationExport,
        NativeSource,
        GoogleExport,
        GoogleCloudStorageExport,
        GmailImport,
        ImportReport,
        OneDriveImportJson,
        SiteStructureImport,
        Storage,
        File,
        Admin,
        Administration,
        Logging,
        LoggingLink
    }
}
