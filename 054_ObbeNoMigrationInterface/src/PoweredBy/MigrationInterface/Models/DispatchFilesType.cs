namespace PoweredBy.MigrationInterface.Models
{
    /// <summary>
    /// Kind of files a dispatch uploads; TraceFiles is the default value.
    /// </summary>
    public enum DispatchFilesType
    {
        TraceFiles = 0,
        StartMigrationConfiguration = 1,
        RegularConfiguration = 2,
        WindowUpdatesLog = 3,
        ClamAv = 4,
        /// <summary>Resource and user mapping templates, kept at one path across runs (no date).</summary>
        ResourceUserMappingTemplate = 5,
        /// <summary>Every file of a migration's trace (the secondary's service trace upload).</summary>
        All = 6,
        /// <summary>The service's own trace files (the older secondary node).</summary>
        Service = 7,
    }
}
