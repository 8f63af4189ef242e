/*
 * Two plain settings classes for Dropbox import: an advanced set of batch sizes, a per-request
 * result limit, a timeout-check value and an email switch, and a basic set of authorisation, test,
 * admin, retry and domain values.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class DropBoxImportAdvancedSettings
    {

        [ConfigurationMap("DropboxFolderBatchSize")]
        public int FolderBatchSize { get; set; }

        [ConfigurationMap("DropboxFileBatchSize")]
        public int FileBatchSize { get; set; }

        [ConfigurationMap("DropboxMaximumResultsPerRequest")]
        public int MaximumResultsPerRequest { get; set; }

        [ConfigurationMap("DropboxBatchTimeoutCheck")]
        public int BatchTimeoutCheck { get; set; }

        [ConfigurationMap("DropboxSendEmailNotification")]
        public bool SendEmailNotification { get; set; }
    }

    public class DropBoxImportSettings
    {

        /// <summary>
        /// Unlike the export settings, these keys carry no Export suffix, so an import key and its
        /// export counterpart, such as DropboxTestUserName and DropboxTestUserNameExport, stay
        /// distinct strings.
        /// </summary>
        [ConfigurationMap("DropboxAuthorisationCode")]
        public string AuthorisationCode { get; set; }

        [ConfigurationMap("DropboxTestUserName")]
        public string TestUserName { get; set; }

        [ConfigurationMap("DropboxTestTeamFolder")]
        public string TestTeamFolder { get; set; }

        [ConfigurationMap("DropboxAdminEmail")]
        public string AdminEmail { get; set; }

        [ConfigurationMap("DropboxRetryCount")]
        public int RetryCount { get; set; }

        [ConfigurationMap("DropboxDomain")]
        public string DomainName { get; set; }
    }
}
