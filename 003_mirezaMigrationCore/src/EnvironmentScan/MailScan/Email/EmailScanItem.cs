using System;
using System.Collections.Generic;


namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
    /// <summary>
    /// One scanned message as reported by a discovery service; the aggregator reads every property
    /// here except the deleted, junk, attachment and public-folder flags.
    /// </summary>
    public class EmailScanItem
    {
        public EmailScanItem() { }

        public DateTime Date { get; set; }

        public bool HasAttachments { get; set; }

        public bool IsArchived { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsJunkMail { get; set; }

        public bool IsEncrypted { get; set; }

        public bool IsFromPublicFolder { get; set; }

        public long Size { get; set; }

        /// <summary>The message's id on the source, used to ask the source for its attachment sizes.</summary>
        public string ItemID { get; set; }

        /// <summary>Total size of the attachments; filled only when additional information is asked for.</summary>
        public long AttachmentsSize { get; set; }

        /// <summary>
        /// Starts empty, so a count above one marks a message filed under several folders or
        /// labels.
        /// </summary>
        public HashSet<EmailScanFolder> FoldersOrLabels { get; set; } = new HashSet<EmailScanFolder>();
    }
}
