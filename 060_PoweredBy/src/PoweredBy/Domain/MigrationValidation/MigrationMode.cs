namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Types of migration that are prohibited when scheduled migration are processing.
/// </summary>
public enum MigrationMode
{
    StartMigration = 0,
    CheckUsersOnly = 1,
    RestartFailedUsers = 2,
    RestartFailedItems = 3
}
