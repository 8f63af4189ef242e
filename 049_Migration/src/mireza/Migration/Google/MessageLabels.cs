namespace mireza.Migration.Google
{
    /// <summary>
    /// Gmail's system label ids, as the Gmail API lists them on a message.
    /// </summary>
    public static class MessageLabels
    {
        public const string Inbox = "INBOX";
        public const string Sent = "SENT";
        public const string Draft = "DRAFT";
        public const string Trash = "TRASH";
        public const string Spam = "SPAM";
        public const string Starred = "STARRED";
        public const string Unread = "UNREAD";
        public const string Important = "IMPORTANT";
    }
}
