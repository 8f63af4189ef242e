/*
 * Turns backup mail labels into state flags and a plain label list on an internal mail message.
 */
using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Backup.Utils
{
    public static class GmailLabelUtil
    {
        #region Special Labels
        /// <summary>
        /// These are exactly the labels that set a flag below; Archive, Vault, Chat, Task and
        /// Deleted are not listed and stay in the plain list.
        /// </summary>
        private static string[] _specialLabels = new string[]
        {
            SpecialEmailLabels.Read,
            SpecialEmailLabels.Draft,
            SpecialEmailLabels.Flagged,
            SpecialEmailLabels.Inbox,
            SpecialEmailLabels.Sent,
            SpecialEmailLabels.Trash,
            SpecialEmailLabels.Important,
            SpecialEmailLabels.Spam
        };
        #endregion Special Labels

        /// <summary>
        /// A null list counts as empty, so every flag is cleared and Labels is empty. Example: the
        /// Read marker plus "Work" sets IsRead, leaves the other flags false and gives Labels =
        /// ["Work"].
        /// </summary>
        public static void ProcessLabels(IList<string> labels, ref IInternalMailMessage mail)
        {
            if (labels == null)
                labels = new List<string>();

            mail.IsRead = labels.Contains(SpecialEmailLabels.Read);
            mail.IsDraft = labels.Contains(SpecialEmailLabels.Draft);
            mail.IsFlagged = labels.Contains(SpecialEmailLabels.Flagged);
            mail.IsInbox = labels.Contains(SpecialEmailLabels.Inbox);
            mail.IsSent = labels.Contains(SpecialEmailLabels.Sent);
            mail.IsTrash = labels.Contains(SpecialEmailLabels.Trash);
            mail.IsImportant = labels.Contains(SpecialEmailLabels.Important);
            mail.IsSpam = labels.Contains(SpecialEmailLabels.Spam);
            mail.Labels = labels.Where(x => !_specialLabels.Contains(x)).ToList();
        }
    }
}
