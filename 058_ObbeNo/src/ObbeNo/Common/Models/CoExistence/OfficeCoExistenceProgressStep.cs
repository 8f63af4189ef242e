namespace PoweredBy.Common.Models.CoExistence
{
    /// <summary>
    /// The steps of an Office co-existence run, in the order they run.
    /// </summary>
    public enum OfficeCoExistenceProgressStep
    {
        Prepare,
        PrepareCleanup,
        License,
        Backup,
        Sync,
        ImportMailContacts,
        Cleanup
    }
}
