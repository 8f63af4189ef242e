namespace mireza.Migration.Google
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using mireza.Migration.Google.EnvironmentScan.MailScan;

    /// <summary>
    /// The labels of an exported Gmail message that become its folders and labels: the user's own
    /// labels, without the system ones that GMailItemExporter turns into flags (read, draft,
    /// starred, inbox, sent, trash) or that name no folder.
    /// </summary>
    internal static class LabelHelper
    {
        private static readonly GmailReservedFolderService ReservedFolders = new GmailReservedFolderService();

        private static readonly HashSet<string> OtherSystemLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            MessageLabels.Starred, MessageLabels.Unread, MessageLabels.Important
        };

        /// <summary>
        /// IMAP folder names (X-GM-LABELS): the Gmail system folders ("INBOX", "[Gmail]/...") and
        /// the IMAP system flags ("\Important", "\Starred", ...) are left out.
        /// </summary>
        public static List<string> GetNonSpecialImapLabels(List<string> labels)
        {
            return (labels ?? new List<string>())
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Where(l => !l.StartsWith("\\", StringComparison.Ordinal))
                .Where(l => !l.StartsWith("[Gmail]", StringComparison.OrdinalIgnoreCase))
                .Where(l => !string.Equals(l, Resources.GmailInboxFolderName, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Gmail API label ids and names: the reserved system labels (INBOX, SENT, DRAFT, TRASH,
        /// SPAM, CHAT, CATEGORY_*) and the state labels (STARRED, UNREAD, IMPORTANT) are left out.
        /// </summary>
        public static List<string> GetNonSpecialGmailLabels(List<string> labels)
        {
            return (labels ?? new List<string>())
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Where(l => !ReservedFolders.IsReservedFolderName(l) && !OtherSystemLabels.Contains(l))
                .Where(l => !l.StartsWith(Resources.MessageCategoryLabelPrefix, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
