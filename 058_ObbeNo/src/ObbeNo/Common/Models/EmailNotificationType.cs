namespace PoweredBy.Common.Models
{
    /// <summary>
    /// The e-mails the platform sends: welcome, import confirmation, scheduled migration and its
    /// notification, migration in progress, per-user completion, failure and summaries.
    /// </summary>
    public enum EmailNotificationType
    {
        Welcome,
        ConfirmImport,
        ScheduledMigration,
        ScheduledEmailNotification,
        MigrationInProgress,
        UserCompleted,
        UserFailed,
        UserSummary,
        ScheduledUserSummary
    }
}
