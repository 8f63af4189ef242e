/*
 * Carries the settings of a backup restore run: the restore identifier, the source user name,
 * separate endpoints and restore ids for mails and for documents, and how many of each to process.
 * Eight properties carry the BackupRestore attribute. The folder list does not, and ToString
 * prints only those eight.
 */
using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Core.ConfigSection
{
    public class BackupRestoreSettings
    {
        private string _restoreIdentifier;

        private string _sourceUserName;

        private string _mailsEndpoint;

        private string _documentsEndpoint;

        /// <summary>
        /// Nullable, so a missing count (null) stays distinct from a count of zero; the same holds
        /// for _mailsToProcess.
        /// </summary>
        private long? _documentsToProcess;

        private string _mailsRestoreId;

        private long? _mailsToProcess;

        private string _documentsRestoreId;

        /// <summary>
        /// Starts null, not empty, so readers must check it before enumerating.
        /// </summary>
        private List<string> _foldersToSkipCountingInStatistics;

        public BackupRestoreSettings()
        {

        }

        [BackupRestore]
        public string RestoreIdentifier
        {
            get => this._restoreIdentifier;
            set => this._restoreIdentifier = value;
        }

        [BackupRestore]
        public string SourceUserName
        {
            get => this._sourceUserName;
            set => this._sourceUserName = value;
        }

        [BackupRestore]
        public string MailsEndpoint
        {
            get => this._mailsEndpoint;
            set => this._mailsEndpoint = value;
        }

        [BackupRestore]
        public string DocumentsEndpoint
        {
            get => this._documentsEndpoint;
            set => this._documentsEndpoint = value;
        }

        [BackupRestore]
        public long? DocumentsToProcess
        {
            get => this._documentsToProcess;
            set => this._documentsToProcess = value;
        }

        [BackupRestore]
        public string MailsRestoreId
        {
            get => this._mailsRestoreId;
            set => this._mailsRestoreId = value;
        }

        [BackupRestore]
        public long? MailsToProcess
        {
            get => this._mailsToProcess;
            set => this._mailsToProcess = value;
        }

        [BackupRestore]
        public string DocumentsRestoreId
        {
            get => this._documentsRestoreId;
            set => this._documentsRestoreId = value;
        }

        public List<string> FoldersToSkipCountingInStatistics
        {
            get => this._foldersToSkipCountingInStatistics;
            set => this._foldersToSkipCountingInStatistics = value;
        }

        /// <summary>
        /// Writes one "Name [value]" line per setting, each ending in \n; a null value formats as
        /// empty brackets. MailsToProcess = 120 gives "MailsToProcess [120]", and null gives
        /// "MailsToProcess []". Lines follow the order below, not the field order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.AppendFormat("RestoreIdentifier [{0}]\n", this.RestoreIdentifier);
            result.AppendFormat("SourceUserName [{0}]\n", this.SourceUserName);
            result.AppendFormat("DocumentsToProcess [{0}]\n", this.DocumentsToProcess);
            result.AppendFormat("MailsToProcess [{0}]\n", this.MailsToProcess);
            result.AppendFormat("DocumentsRestoreId [{0}]\n", this.DocumentsRestoreId);
            result.AppendFormat("MailsRestoreId [{0}]\n", this.MailsRestoreId);
            result.AppendFormat("DocumentsEndpoint [{0}]\n", this.DocumentsEndpoint);
            result.AppendFormat("MailsEndpoint [{0}]\n", this.MailsEndpoint);

            return result.ToString();
        }
    }
}
