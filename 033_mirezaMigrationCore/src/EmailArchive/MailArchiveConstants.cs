namespace mireza.Migration.Core.EmailArchive
{
    /// <summary>
    /// Header names that the mail archive exporter reads from archived messages.
    /// </summary>
    internal static class HeaderConstants
    {
        /// <summary>The message's id within the archive.</summary>
        public const string ContentLocation = "Content-Location";

        /// <summary>The mailbox the message was exported from (several users in one archive).</summary>
        public const string OriginalUser = "X-Original-User";

        /// <summary>The comma-separated labels (folders) of the message, as Gmail writes them.</summary>
        public const string XForwarded = "X-Gmail-Labels";
    }

    /// <summary>
    /// The Gmail labels of the special folders in an mbox export.
    /// </summary>
    internal static class ConstantStrings
    {
        public const string MboxInbox = "Inbox";
        public const string MboxSentMail = "Sent Mail";
        public const string MboxDraft = "Draft";
        public const string MboxDrafts = "Drafts";
        public const string MboxTrash = "Trash";
        public const string MboxDeletedItems = "Deleted Items";
        public const string MboxStarred = "Starred";
        public const string MboxGmailSpam = "Spam";
    }

    /// <summary>
    /// Separators and folder names of the mail archive exporter.
    /// </summary>
    internal static class StringConstants
    {
        public const string Comma = ",";

        /// <summary>Joins a message id and the hash of its original user into one key.</summary>
        public const string PkIdSeparator = "|";

        /// <summary>Name of the folder that holds the raw MIME files of an export.</summary>
        public const string MIME = "MIME";
    }
}
