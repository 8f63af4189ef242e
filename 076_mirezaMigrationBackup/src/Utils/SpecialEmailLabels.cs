/*
 * Marker strings that stand for mail states in backup label lists. GmailLabelUtil turns Inbox,
 * Sent, Trash, Draft, Read, Flagged, Important and Spam into flags; the other markers are not
 * handled there.
 */
namespace mireza.Migration.Backup.Utils
{
    public static class SpecialEmailLabels
    {
        public const string Inbox = "__CM_INBOX_";
        public const string Archive = "__CM_ARCHIVE_";
        public const string Vault = "__CM_VAULT_";
        public const string Sent = "__CM_SENT_";
        public const string Trash = "__CM_TRASH_";
        public const string Draft = "__CM_DRAFT_";
        public const string Read = "__CM_READ_";
        public const string Flagged = "__CM_FLAGGED_";
        public const string Chat = "__CM_CHAT_";
        public const string Important = "__CM_IMPORTANT_";
        public const string Spam = "__CM_SPAM_";
        public const string Task = "__CM_TASK_";
        /// <summary>
        /// Unlike the other markers, this one has no double-underscore prefix.
        /// </summary>
        public const string Deleted = "DELETED";
    }
}
