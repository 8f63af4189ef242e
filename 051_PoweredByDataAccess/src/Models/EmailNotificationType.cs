namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Kind of a project's e-mail notification setting (stored as int); it decides which settings
/// class reads the entry's Data.
/// </summary>
public enum EmailNotificationType
{
    ScheduledEmailNotification,
    UserCompleted,
    Summary,
    MigrationItemFailed
}
