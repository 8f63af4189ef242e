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
        LinksParser,
        EmailSize,
        FilesSize,
        // the grid column of the items' send-email-on-complete choice (UsersController.GetColumnsConfiguration)
        SendEmailOnComplete,
        // the grid column of the items' confirm-import choice (ConnectionBatchesController, with the ConfirmImport e-mail notification)
        CanMigrateImport
    }
}
