namespace mireza.Grpc
{
    /// <summary>
    /// Fixed names shared by the migration services.
    /// </summary>
    public static class Flags
    {
        /// <summary>
        /// The folder under the common application folder that holds the data of the e-mail
        /// notification migrations (one subfolder per project and notification type).
        /// </summary>
        public const string EmailNotificationDataFolderName = "EmailNotificationData";
    }
}
