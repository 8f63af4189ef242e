namespace PoweredBy.Common.Notification
{
    public enum NotificationLevel
    {
        /// <summary>
        /// System is 0, the default for an unset level.
        /// </summary>
        System,
        Customer,
        User
    }
}
