namespace mireza.Migration.Google.DriveReadiness
{
    /// <summary>
    /// The findings of the Drive readiness checks; each is written to "&lt;category&gt;.csv" in the
    /// scan's results folder.
    /// </summary>
    public enum ReadinessCategory
    {
        MissingUserAccounts,
        SelfMigration,
        InvalidSource,
        MigratingToNewAccount,
        MissingGroups,
        MissingGroupMembers
    }
}
