/*
 * Holds the placeholder label tokens used in backed-up mail. GmailLabelUtil turns eight of them
 * into message flags and removes them from the label list; in that method, any other token stays
 * in the list as an ordinary label.
 */
using System.Threading.Tasks;

namespace mireza.Migration.Google.RestoreBackup.Utils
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
        public const string Deleted = "DELETED";
    }
}
