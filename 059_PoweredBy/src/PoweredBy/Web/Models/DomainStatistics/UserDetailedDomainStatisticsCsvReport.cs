/*
 * Row type for a per-user CSV report of migrated items. The caller sets the totals directly and
 * fills the per-type fields through SetCountAndSize, once for each message type. The totals are
 * never derived from the per-type fields.
 */
using mireza.Migration.Core;
using CsvHelper.Configuration.Attributes;

namespace PoweredBy.Web.Models.DomainStatistics {
    public class UserDetailedDomainStatisticsCsvReport {
        public UserDetailedDomainStatisticsCsvReport() {
        }

        /// <summary>
        /// The CsvHelper Name attribute sets the column header. Properties without it, from
        /// AppointmentSize onward, are headed by their property name.
        /// </summary>
        [Name("User ID")]
        public string UserId { get; set; }
        [Name("Total Migrated Size (bytes)")]
        public long TotalSizeBytes { get; set; }

        [Name("Total Migration Time (ms)")]
        public long TotalTimeMs { get; set; }

        [Name("Total Migrated Items")]
        public long TotalCount { get; set; }

        /// <summary>
        /// Only the Appointment, Mail, Document, Task and Other types carry a size field; every
        /// other type records a count only.
        /// </summary>
        public long AppointmentSize { get; set; }

        public long AppointmentCount { get; set; }

        public long ContactCount { get; set; }

        public long DocumentSize { get; set; }

        public long DocumentCount { get; set; }

        public long FolderCount { get; set; }

        public long GroupCount { get; set; }

        public long MailSize { get; set; }

        public long MailCount { get; set; }

        public long NoteCount { get; set; }

        public long TaskSize { get; set; }

        public long TaskCount { get; set; }

        public long OtherSize { get; set; }

        public long OtherCount { get; set; }

        public long DocumentFolderCount { get; set; }

        /// <summary>
        /// Assigns rather than adds, so a second call for the same type overwrites the earlier
        /// values. For Contact, Folder, Group, Note and DocumentFolder the size argument is
        /// dropped. For example, (Contact, 12, 4096) sets ContactCount to 12 and keeps no size.
        /// MessageType values with no case here change nothing.
        /// </summary>
        public void SetCountAndSize(MessageType type, long count, long size) {
            switch (type) {
                case MessageType.Mail:
                    MailCount = count;
                    MailSize = size;
                    break;

                case MessageType.Appointment:
                    AppointmentCount = count;
                    AppointmentSize = size;
                    break;

                case MessageType.Contact:
                    ContactCount = count;
                    break;

                case MessageType.Task:
                    TaskSize = size;
                    TaskCount = count;
                    break;

                case MessageType.Document:
                    DocumentCount = count;
                    DocumentSize = size;
                    break;

                case MessageType.Folder:
                    FolderCount = count;
                    break;

                case MessageType.Group:
                    GroupCount = count;
                    break;

                case MessageType.Other:
                    OtherSize = size;
                    OtherCount = count;
                    break;

                case MessageType.Note:
                    NoteCount = count;
                    break;

                case MessageType.DocumentFolder:
                    DocumentFolderCount = count;
                    break;
            }
        }
    }
}
