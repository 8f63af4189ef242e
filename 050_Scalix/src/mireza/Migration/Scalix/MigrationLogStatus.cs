namespace mireza.Migration.Scalix
{
    /// <summary>
    /// The status texts the Scalix exporter writes to the user's statistics and log while it
    /// works through mail, contacts, calendar and tasks.
    /// </summary>
    internal enum MigrationLogStatus
    {
        Running,
        ConversionStopped,
        FolderProcessingError,
        ProcessingContacts,
        ProcessingContactError,
        ProcessingcCalendar,
        ProcessingCalenderError
    }
}
