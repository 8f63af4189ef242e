namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum CalendarPermissionLevel
    {
        None,
        AuthoredItemsDeleter,
        CoOwner,
        Editor,
        FreeBusyTime,
        FreeBusyTimeAndSubjectAndLocation,
        Owner,
        READ,
        custom
    }
}
