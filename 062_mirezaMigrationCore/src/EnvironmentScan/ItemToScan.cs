/*
 * Describes one item an environment scan covers: export and import user names and types, a folder,
 * an archive path and a password, plus flags for which kinds of content to scan. Each instance
 * gets its own random key, and ToString shows the export user name.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class ItemToScan
    {
        private string folderField;
        private string exportUserNameField;
        private string importUserNameField;
        private string importTypeField;
        private string exportTypeField;
        private string archivePathField;
        private string passwordField;
        /// <summary>
        /// These six content flags all start false, so with none set no content kind is selected
        /// for this item.
        /// </summary>
        private bool scanEmailsField;
        private bool scanCalendarField;
        private bool scanTasksField;
        private bool scanContactsField;
        private bool scanNotesField;
        private bool scanFilesField;
        /// <summary>
        /// Set with Guid.NewGuid at construction, so two separately created items have different
        /// keys even when every other field matches. The setter lets a stored key replace the
        /// generated one.
        /// </summary>
        private System.Guid itemKeyField = System.Guid.NewGuid();
        /// <summary>
        /// Defaults to an empty string, unlike the other string fields, which start null.
        /// </summary>
        private string mailboxTypeField = string.Empty;
        private bool hasArchiveMailboxField;

        public ItemToScan()
        {
        }

        public System.Guid ItemKey
        {
            get
            {
                return this.itemKeyField;
            }
            set
            {
                this.itemKeyField = value;
            }
        }

        public string Folder
        {
            get
            {
                return this.folderField;
            }
            set
            {
                this.folderField = value;
            }
        }

        public string ExportUserName
        {
            get
            {
                return this.exportUserNameField;
            }
            set
            {
                this.exportUserNameField = value;
            }
        }

        public string ImportUserName
        {
            get
            {
                return this.importUserNameField;
            }
            set
            {
                this.importUserNameField = value;
            }
        }

        public string ImportType
        {
            get
            {
                return this.importTypeField;
            }
            set
            {
                this.importTypeField = value;
            }
        }

        public string ExportType
        {
            get
            {
                return this.exportTypeField;
            }
            set
            {
                this.exportTypeField = value;
            }
        }

        public string ArchivePath
        {
            get
            {
                return this.archivePathField;
            }
            set
            {
                this.archivePathField = value;
            }
        }

        /// <summary>
        /// Stored and returned as a plain string; this class does not transform it.
        /// </summary>
        public string Password
        {
            get
            {
                return this.passwordField;
            }
            set
            {
                this.passwordField = value;
            }
        }

        public bool ScanEmails
        {
            get
            {
                return this.scanEmailsField;
            }
            set
            {
                this.scanEmailsField = value;
            }
        }

        public bool ScanCalendar
        {
            get
            {
                return this.scanCalendarField;
            }
            set
            {
                this.scanCalendarField = value;
            }
        }

        public bool ScanTasks
        {
            get
            {
                return this.scanTasksField;
            }
            set
            {
                this.scanTasksField = value;
            }
        }

        public bool ScanContacts
        {
            get
            {
                return this.scanContactsField;
            }
            set
            {
                this.scanContactsField = value;
            }
        }

        public bool ScanNotes
        {
            get
            {
                return this.scanNotesField;
            }
            set
            {
                this.scanNotesField = value;
            }
        }

        public bool ScanFiles
        {
            get
            {
                return this.scanFilesField;
            }
            set
            {
                this.scanFilesField = value;
            }
        }

        /// <summary>
        /// Returns ExportUserName unchanged, so it yields null when no export user name is set, and
        /// any list or log that shows the item displays that name.
        /// </summary>
        public override string ToString()
        {
            return this.ExportUserName;
        }

        public string MailboxType
        {
            get
            {
                return this.mailboxTypeField;
            }
            set
            {
                this.mailboxTypeField = value;
            }
        }

        public bool HasArchiveMailbox
        {
            get
            {
                return this.hasArchiveMailboxField;
            }
            set
            {
                this.hasArchiveMailboxField = value;
            }
        }
    }
}
