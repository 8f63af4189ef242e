/*
 * Holds the mail statistics gathered for one scanned mailbox: item counts, total and attachment
 * sizes, oldest and newest item dates, the mailbox type and whether an archive mailbox exists.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Mail
{
    public class EmailScanStatisticsEntity : InternalBase
    {
        public EmailScanStatisticsEntity() { }

        /// <summary>
        /// Hands configuration, user id and the optional data access to InternalBase first, then
        /// sets Id from the given id.
        /// </summary>
        public EmailScanStatisticsEntity(Configuration configuration, string id, string userId, IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
            this.Id = id;
        }

        public long TotalEmails { get; set; }
        public long Archived { get; set; }
        public long Encrypted { get; set; }
        public DateTime? OldestItem { get; set; }
        public DateTime? NewestItem { get; set; }
        public long TotalSize { get; set; }
        public long AttachmentsSize { get; set; }
        public long MultipleLabelsOrFolders { get; set; }
        public string MailboxType { get; set; }

        public bool HasArchiveMailbox { get; set; }
    }
}
