using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.RestoreBackup.Utils
{
    /// <summary>
    /// util methods with some overlap with code functions for mail.
    /// </summary>
    public static class GmailLabelUtil
    {
        private static string[] specialLabels = {
            SpecialEmailLabels.Read,
            SpecialEmailLabels.Draft,
            SpecialEmailLabels.Flagged,
            SpecialEmailLabels.Inbox,
            SpecialEmailLabels.Sent,
            SpecialEmailLabels.Trash,
            SpecialEmailLabels.Important,
            SpecialEmailLabels.Spam
        };

        /// <summary>
        /// updates label information on the mail message. Must call before actually saving the mail.
        /// </summary>
        /// <param name="labels">labels of the backed up mail</param>
        /// <param name="mail">mail message to update</param>
        public static void ProcessLabels(IList<string> labels, ref IInternalMailMessage mail)
        {
            // Null is treated as no labels, so every flag becomes false and the label list is
            // empty.
            if (labels == null)
            {
                labels = new List<string>();
            }

            mail.IsRead = labels.Contains(SpecialEmailLabels.Read);
            mail.IsDraft = labels.Contains(SpecialEmailLabels.Draft);
            mail.IsFlagged = labels.Contains(SpecialEmailLabels.Flagged);
            mail.IsInbox = labels.Contains(SpecialEmailLabels.Inbox);
            mail.IsSent = labels.Contains(SpecialEmailLabels.Sent);
            mail.IsTrash = labels.Contains(SpecialEmailLabels.Trash);
            mail.IsImportant = labels.Contains(SpecialEmailLabels.Important);
            mail.IsSpam = labels.Contains(SpecialEmailLabels.Spam);
            // Only non-special labels are kept as real labels; the special markers become the
            // flags above.
            mail.Labels = labels.Where(o => !specialLabels.Contains(o)).ToList();
        }
    }
}
