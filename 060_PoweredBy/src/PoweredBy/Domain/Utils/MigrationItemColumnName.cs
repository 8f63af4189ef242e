namespace PoweredBy.Domain.Utils
{
    /// <summary>
    /// Lists the columns of a migration item used in file import and export.
    /// </summary>
    public enum MigrationItemColumnName
    {
        ExportName,
        ImportName,
        Name,
        Description,
        Password,
        DocumentsPath,
        ArchivePath,
        Mail,
        Contacts,
        Calendar,
        Tasks,
        Drive,
        Sites,
        Notes,
        Channels,
        DocumentsDestinationPath,
        LinksParser
    }
}
