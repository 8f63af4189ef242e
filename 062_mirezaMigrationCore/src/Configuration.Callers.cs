using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Settings that callers read from the configuration and 062's other files lack: the
    /// destination settings of a Dropbox import (ConfigurationValidater), the Gmail export API and the
    /// names 027 ThreadController starts a run with.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// Export and import name of the single user that a system address book (GAL) run processes.
        /// </summary>
        public const string SystemAddressBookName = "SystemAddressBook";

        /// <summary>
        /// The application (tenant) id a desktop migration runs under: the desktop's own id.
        /// </summary>
        public static string CurrentTenantY => DESKTOP_GUID;

        /// <summary>
        /// Joins the export and import name in a Vault matter name and its cached file names.
        /// </summary>
        public const string EMAIL_SEPARATOR = "_";

        /// <summary>
        /// Space-separated OAuth scopes of the Google admin token.
        /// </summary>
        public string AdminScopes { get; set; } = "https://www.googleapis.com/auth/admin.directory.user https://www.googleapis.com/auth/admin.directory.group";

        /// <summary>
        /// The id of the standard configuration: the one the desktop edition runs under.
        /// </summary>
        public const string StandardConfigID = DESKTOP_GUID;

        /// <summary>
        /// File extensions of the logs that the SharePoint migration API writes beside the migration.
        /// </summary>
        public static readonly string[] SharePointMigrationApiLogFileExtensions = { ".log", ".csv", ".json", ".txt" };

        /// <summary>
        /// The database of the platform that runs this configuration.
        /// </summary>
        [GlobalSetting]
        public DatabaseProvider DatabaseProvider { get; set; } = DatabaseProvider.PostgreSql;

        /// <summary>
        /// Whether the logs of this configuration go to the central (cloud) log storage.
        /// </summary>
        [GlobalSetting]
        public bool CentralisedLogging { get; set; }

        /// <summary>
        /// The id of the instance (installation) that runs this configuration.
        /// </summary>
        [GlobalSetting]
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// The platform connections (source and destination) this configuration was merged from.
        /// </summary>
        [GlobalSetting]
        public int SourceConnectionId { get; set; }

        [GlobalSetting]
        public int DestinationConnectionId { get; set; }

        /// <summary>
        /// How the migration items of this configuration are put into batches.
        /// </summary>
        [GlobalSetting]
        public MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType MigrationItemsBatchType { get; set; } = MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType.Directly;

        /// <summary>
        /// Whether groups keep the default maximum number of recipients (standard configuration only).
        /// </summary>
        [GlobalSetting]
        public bool UseDefaultGroupMaxRecipients { get; set; } = true;

        /// <summary>
        /// The item of a Notes person document that holds the user's SMTP address.
        /// </summary>
        [NotesSetting]
        [ReportingLayout("Mail Address Field", "Source Platform Migration Settings", 40)]
        public string NotesExportMailField { get; set; } = "InternetAddress";

        /// <summary>
        /// The Notes domain suffix that is cut from a common name to make the import name (empty: none).
        /// </summary>
        [NotesSetting]
        [ReportingLayout("Notes Domain", "Source Platform Migration Settings", 40)]
        public string NotesExportDomain { get; set; } = string.Empty;

        /// <summary>
        /// The GroupWise domain folder that the desktop's trusted-application tool works on.
        /// </summary>
        [GroupWiseSetting]
        public string GroupWiseDomainPath { get; set; } = string.Empty;

        /// <summary>
        /// Whether the desktop plays a sound (WavFileName) when a migration ends.
        /// </summary>
        [GlobalSetting]
        public bool PlaySound { get; set; }

        [GlobalSetting]
        public string WavFileName { get; set; } = string.Empty;

        /// <summary>
        /// The PowerShell script run before the users of an Exchange source are read.
        /// </summary>
        [GlobalSetting]
        public string PowershellGetUserInitScript { get; set; } = string.Empty;

        /// <summary>
        /// The form in which the exported migration data is kept.
        /// </summary>
        [GlobalSetting]
        public MigrationMarkup MigrationMarkup { get; set; } = MigrationMarkup.Default;

        /// <summary>
        /// The API a Google export reads mail with.
        /// </summary>
        public GoogleExportEmailApi GoogleExportEmailApi { get; private set; } = GoogleExportEmailApi.GMailAPI;

        /// <value>Gets or sets the user name used to test the import Dropbox service</value>
        [DropboxImportSetting]
        [ReportingLayout("Test User Name", "Destination Platform Migration Settings", 64)]
        public string DropboxTestUserName { get; set; } = string.Empty;

        /// <value>Gets or sets the team folder used to test the import Dropbox service</value>
        [DropboxImportSetting]
        [ReportingLayout("Test Team Folder", "Destination Platform Migration Settings", 64)]
        public string DropboxTestTeamFolder { get; set; } = string.Empty;

        /// <value>Gets or sets the admin e-mail that gives rights to the Dropbox team of the import</value>
        [DropboxImportSetting]
        [ReportingLayout("Admin Email", "Destination Platform Migration Settings", 64)]
        public string DropboxAdminEmail { get; set; } = string.Empty;
    }
}
