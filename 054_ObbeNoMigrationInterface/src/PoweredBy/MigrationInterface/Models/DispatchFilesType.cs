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
    }
}
