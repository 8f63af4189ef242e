namespace mireza.Migration.Imap
{
    /// <summary>
    /// Fixed IMAP folder names, used where a server's special folders are not configured.
    /// </summary>
    internal static class StringConstants
    {
        public const string Imap4InboxFolderName = "Inbox";
        public const string Imap4DraftsFolderName = "Drafts";
        public const string Imap4SentFolderName = "Sent";
        public const string Imap4TrashFolderName = "Trash";
        public const string Imap4SpamFolderName = "Spam";
    }
}
