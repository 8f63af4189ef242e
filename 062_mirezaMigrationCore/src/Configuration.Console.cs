using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Settings the console's settings objects copy by name (021 MigrationSettingsPanel.CopyConfigurationProperties),
    /// taken over from the older 003 Configuration with their attributes.
    /// </summary>
    public partial class Configuration
    {
        private bool gmailUseSsl;

        [GMailSetting]
        public bool GMailUseSSL
        {
            get { return this.gmailUseSsl; }

            // Setting this also sets HttpScheme, so the scheme follows the last value assigned
            // here. A later direct change to HttpScheme can make the two disagree.
            set
            {
                if (value)
                {
                    this.HttpScheme = "https";
                }
                else
                {
                    this.HttpScheme = "http";
                }

                this.gmailUseSsl = value;
            }
        }

        [GMailSetting]
        [ReportingLayout("Modify Request", "Destination Platform Server Settings", 83)]
        public bool GMailRemoveExpect100 { get; set; }

        [GMailSetting]
        public bool TraceGoogleLibrary { get; set; }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Base URL", "Source Platform Server Settings", 25)]
        public string ExchangeBaseUrl { get; set; }

        [ReportingLayout("Authentication Method", "Source Platform Server Settings", 27)]
        [ExchangeSetting]
        public System.Management.Automation.Runspaces.AuthenticationMechanism AuthenticationMethod { get; set; }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("Exchange Test Username", "Source Platform Server Settings", 100.5f)]
        public string ExchangeTestUserName { get; set; }

        /// <summary>
        /// This shares report order 27 with Authentication Method, so the order between the two
        /// rows is not set by this value.
        /// </summary>
        [ReportingLayout("Keep Alive", "Source Platform Server Settings", 27)]
        [ExchangeSetting]
        public bool ExchangeKeepAlive { get; set; }

        [ExchangeSetting(Sanitize = true)]
        [ReportingLayout("ActiveDirectory Address", "Source Platform Server Settings", 18.6f)]
        public string ActiveDirectoryAddress { get; set; }

        [ExchangeSetting]
        [ReportingLayout("Active Directory Base DN", "Source Platform Server Settings", 19)]
        public string ActiveDirectoryBaseDN { get; set; }

        [ExchangeSetting]
        [ReportingLayout("Configuration DN", "Source Platform Server Settings", 21)]
        public string ConfigurationDN { get; set; }

        [ExchangeSetting]
        [ReportingLayout("Organisation Name", "Source Platform Server Settings", 22)]
        public string OrganisationName { get; set; }

        [ExchangeSetting]
        [ReportingLayout("Search Filter", "Source Platform Server Settings", 20)]
        public string ActiveDirectorySearchFilter { get; set; }

        [ExchangeSetting]
        public bool ExchangeIncludePublicFoldersList { get; set; }

        [ReportingLayout("Include OneDrive Users Team Sites User List Export", "Source Platform Migration Settings", 194)]
        [ExchangeWsExportSetting()]
        public bool SharePointIncludeOneDriveTeamSitesUserListExport { get; set; } = false;

        [ReportingLayout("Public Folder User Name", "Destination Platform Server Settings", 86.2f)]
        [ExchangeWsSetting(Sanitize = true)]
        public string ExchangeWsPublicFolderUserName { get; set; }

        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 220)]
        [ExchangeWsSetting()]
        public long SharePointMaxFileSize { get; set; }

        [ReportingLayout("Teams/Sites Directory", "Destination Platform Migration Settings", 228)]
        [ExchangeWsSetting]
        public SharePointTeamSiteSubPath SharePointTeamSiteSubPath { get; set; }

        [ReportingLayout("Ignore Sync Limits", "Destination Platform Migration Settings", 228.1f)]
        [ExchangeWsSetting]
        public bool SharePointIgnoreSyncLimits { get; set; }

        [ReportingLayout("User Name", "Source Platform Server Settings", 58)]
        [ConsumerOutlookSetting(Sanitize = true)]
        public string ConsumerOutlookName { get; set; }

        [ConsumerOutlookSetting(Encrypt = true, Sanitize = true)]
        public string ConsumerOutlookPassword { get; set; }

        [ConsumerYahooSetting(Sanitize = true)]
        [ReportingLayout("User Name", "Source Platform Server Settings", 59)]
        public string ConsumerYahooName { get; set; }

        [ConsumerYahooSetting(Encrypt = true, Sanitize = true)]
        public string ConsumerYahooPassword { get; set; }

        /// <summary>
        /// This row uses order 406, far above the other Dropbox rows, so it lists after them. It
        /// carries Encrypt and Sanitize while still having a report row, unlike the other
        /// credentials here.
        /// </summary>
        [ReportingLayout("Authorisation Code", "Destination Platform Migration Settings", 406.0f)]
        [DropboxImportSetting(Encrypt = true, Sanitize = true)]
        public string DropboxAuthorisationCode { get; set; }

        /// <summary>
        /// These import settings use the same captions as the export group, such as "Retry Count"
        /// and "Test User Name". The section name keeps them apart in reports, so do not move them
        /// into a source section.
        /// </summary>
        [DropboxImportSetting]
        [ReportingLayout("Retry Count", "Destination Platform Migration Settings", 65)]
        public int DropboxRetryCount { get; set; }

        [DropboxImportSetting]
        [ReportingLayout("File Modified Notification", "Destination Platform Migration Settings", 65)]
        public bool DropboxSendEmailNotification { get; set; }

        [ReportingLayout("Folder Batch Size", "Destination Platform Migration Settings", 65)]
        [DropboxImportSetting]
        public int DropboxFolderBatchSize { get; set; }

        [DropboxImportSetting]
        [ReportingLayout("File Batch Size", "Destination Platform Migration Settings", 65)]
        public int DropboxFileBatchSize { get; set; }

        [ReportingLayout("Batch Complete Timeout Check", "Destination Platform Migration Settings", 65)]
        [DropboxImportSetting]
        public int DropboxBatchTimeoutCheck { get; set; }

        [DropboxImportSetting]
        [ReportingLayout("Maximum Results Per Request", "Destination Platform Migration Settings", 65)]
        public int DropboxMaximumResultsPerRequest { get; set; }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Send Individual Contacts", "Destination Platform Migration Settings", 200)]
        public bool UseAlternateContactImport { get; set; }

        [ReportingLayout("Save Results To Disk", "Output Options", 515)]
        [GlobalSetting]
        public bool SaveResultsToDisk { get; set; }

        [GlobalSetting]
        [ReportingLayout("Save Results On Cancel", "Output Options", 516)]
        public bool SaveResultsOnCancel { get; set; }

        /// <summary>
        /// Shares order 106 with Address Book Groups, so the order between these two Contact
        /// Options entries depends on how the reporter resolves ties.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Skip Quest Migration Manager System Contacts", "Contact Options", 106)]
        public bool SkipQmmContacts { get; set; }

        [GlobalSetting]
        [ReportingLayout("Torletra Include Folders", "Torletra Options", 1)]
        public List<string> TorletraIncludeFolders { get; set; } = new List<string>();

        [GlobalSetting]
        [ReportingLayout("Torletra Include Categories", "Torletra Options", 2)]
        public List<string> TorletraIncludeCategories { get; set; } = new List<string>();

        [LotusNotes]
        [GlobalSetting]
        [ReportingLayout("Startup Delay", "Source Platform Migration Settings", 171)]
        public int NotesStartupDelay { get; set; }

        [GlobalSetting]
        [ReportingLayout("Flash Taskbar", "Notification Settings", 523f)]
        public bool FlashTaskbar { get; set; }

        [GlobalSetting]
        public List<NameValueStringPair> PowershellVariablesExport { get; set; } = new List<NameValueStringPair>();

        /// <summary>
        /// The PowerShell settings carry no ReportingLayout attribute and are left out of the
        /// report. The variables pair names with string values.
        /// </summary>
        [GlobalSetting]
        public List<NameValueStringPair> PowershellVariables { get; set; } = new List<NameValueStringPair>();

        [GlobalSetting]
        public SimpleRunCondition RunPowershellInit { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellInitScript { get; set; }

        [GlobalSetting]
        public SimpleRunCondition RunPowershellBefore { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellBeforeScript { get; set; }

        /// <summary>
        /// The after step uses RunCondition, while the init, before and finalize steps use
        /// SimpleRunCondition, so it has its own set of conditions.
        /// </summary>
        [GlobalSetting]
        public RunCondition RunPowershellAfter { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellAfterScript { get; set; }

        [GlobalSetting]
        public SimpleRunCondition RunPowershellFinalize { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellFinalizeScript { get; set; }

        [ReportingLayout("Produce User Reports", "Reports", 562f)]
        [GlobalSetting]
        public bool ProduceUserReports { get; set; }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Multi-Server Drive Migration", "Destination Platform Migration Settings", 595)]
        public bool DocumentsAllowMultiServer { get; set; }

        [ReportingLayout("Write Shared Drive Permissions CSV", "Other Options", 596)]
        [GlobalSetting]
        public bool TeamDriveWritePermissionsCsv { get; set; }
    }
}
