namespace mireza.Migration.Notes
{
    /// <summary>
    /// Names of Notes items, views and MIME headers that the exporters read.
    /// </summary>
    internal static class NotesConstants
    {
        public const string ITEMNAME_FORM = "Form";
        public const string ITEMNAME_BODY_TEXT = "Body";
        public const string ITEMNAME_POSTED_DATE = "PostedDate";
        public const string ITEMNAME_DELIVERED_DATE = "DeliveredDate";
        public const string ITEMNAME_CREATED_DATE = "Date";
        public const string ITEMNAME_NOTES_MODIFIED_DATE = "$LastModified";
        public const string ITEMNAME_PRIMARY_REPLY_DATE = "$PrimaryReplyDate";
        public const string ITEMNAME_PRIMARY_MODIFIED_DATE = "$PrimaryModifiedDate";
        public const string ITEMNAME_PRIMARY_CREATED_DATE = "$PrimaryCreatedDate";
        public const string MIME_MESSAGE_ID = "$MessageID";
        public const string NOTES_FOLDER_ALLDOCUMENTS = "($All)";
        /// <summary>Header that carries the migration id of a message migrated earlier.</summary>
        public const string ZENROVO_ID = "X-ZenroVo-ID";
    }
}
