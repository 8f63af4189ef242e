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
        MigrationCompleted = 4,
        RoleRecoveryRequiredStandard = 5,
        ProjectDeleted = 6,

        // Other names callers give the kinds above.
        Standard = None,
        Default = None,
        CategorizedMessage = None,
        Automatic = None,
        FailedUsers = FailedUser,
        MigrationInProgress = InProgress
    }

    public enum NotificationType
    {
        Success = 0,
        Error = 1,
        Info = 2,
        Warning = 3,

        // Who a notification is for, and migration progress messages.
        User = 4,
        System = 5,
        Both = 6,
        MigrationProgress = 7,

        // Other names callers give the kinds above.
        Message = Info,
        Information = Info,
        International = Info,
        TextWithTitle = Info,
        ErrorMessage = Error
    }
}
