namespace mireza.Migration.Notes
{
    /// <summary>
    /// How a Notes database is opened (local, cached master, replay) and what it is read for.
    /// </summary>
    internal enum ImportMode
    {
        Default,
        Email,
        Contacts,
        Group,
        Calendar,
        Resource,
        Tasks,
        LocalInFolder,
        MasterCachedInFolder,
        Replay
    }
}
