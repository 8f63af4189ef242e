/// <summary>
/// Answer to the exit prompt of the main window: nothing was running, keep the migration running
/// in the service, stop the migration, or cancel closing.
/// </summary>
internal enum ExitChoice
{
    NotRunning,
    KeepRunning,
    StopMigration,
    Cancel
}
