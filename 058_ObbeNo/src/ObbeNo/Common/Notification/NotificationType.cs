namespace PoweredBy.Common.Notification
{
    /// <summary>
    /// Zero is the default for both enums, so an unset value reads as None or Success.
    /// </summary>
    public enum MetaType
    {
        None = 0,
        InProgress = 1,
        FailedUser = 2,
        MigrationStarted = 3,
        MigrationCompleted = 4
    }

    public enum NotificationType
    {
        Success = 0,
        Error = 1,
        Info = 2,
        Warning = 3
    }
}
