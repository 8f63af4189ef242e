/*
 * Holds the migration program's fixed limits and names as constants, and declares the private
 * state that the rest of the Configuration class reads and writes. The constants cover size and
 * item caps for SharePoint packages, per-source names of well-known mail folders, log and
 * date-format settings, OAuth URL templates, failed-item thresholds and Google Vault concurrency
 * defaults. The instance fields carry per-run choices such as authentication methods, delta
 * switches and lookup tables of SharePoint user configurations. None of them has an initializer,
 * so each starts at its type's default until another member of the class assigns it.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Core
{
	public partial class Configuration
	{
		public const string OMITTED = "(omitted)";
		/// <summary>
		/// 107374182400 is 100 × 1,073,741,824, so 100 GiB in binary units; it needs a long because
		/// it exceeds int.MaxValue (2,147,483,647).
		/// </summary>
		public const long SHARE_POINT_MAX_FILE_SIZE = 107374182400; // 100GB
		public const int SHAREPOINT_MIGRATION_API_MAX_PACKAGE_ITEMS = 250;//The intersection of all rules is - 250 items per package or 256000 KiB the total size of all items calculated as sum of all items sizes
		/// <summary>
		/// 262144000 = 250 × 1,048,576 = 256,000 × 1,024, so the byte value agrees with both the
		/// 250 MB and the 256000 KiB figures in the comments.
		/// </summary>
		public const long SHAREPOINT_MIGRATION_API_MAX_PACKAGE_SIZE = 262144000; // 250 MegaBytes (MegaByte = 1,048,576 bytes),//The intersection of all rules is - 250 items per package or 256000 KiB the total size of all items calculated as sum of all items sizes
		public const string DESKTOP_GUID = "AED6FA3E-6AE3-4400-9FEC-7CC1C4B6FD7A";
		/// <summary>
		/// IMAP reserves the name INBOX and matches it case-insensitively, while the other IMAP
		/// names are ordinary mailbox names whose spelling depends on the server.
		/// </summary>
		public const string STR_IMAP_FOLDER_INBOX = "INBOX";
		public const string STR_IMAP_FOLDER_DRAFTS = "Drafts";
		public const string STR_IMAP_FOLDER_SENT = "Sent Items";
		public const string STR_IMAP_FOLDER_TRASH = "Trash";
		public const string STR_IMAP_FOLDER_JUNK = "Junk";
		/// <summary>
		/// The Oracle names differ from the IMAP set in case and wording (Inbox against INBOX, Sent
		/// against Sent Items) and include no junk entry, so each source must use its own
		/// constants.
		/// </summary>
		public const string STR_ORACLE_FOLDER_INBOX = "Inbox";
		public const string STR_ORACLE_FOLDER_DRAFTS = "Drafts";
		public const string STR_ORACLE_FOLDER_SENT = "Sent";
		public const string STR_ORACLE_FOLDER_TRASH = "Trash";
		/// <summary>
		/// These upper-case values match Gmail's system label IDs, which is why drafts is the
		/// singular DRAFT and junk is SPAM.
		/// </summary>
		public const string STR_GOOGLE_VAULT_FOLDER_INBOX = "INBOX";
		public const string STR_GOOGLE_VAULT_FOLDER_DRAFTS = "DRAFT";
		public const string STR_GOOGLE_VAULT_FOLDER_SENT = "SENT";
		public const string STR_GOOGLE_VAULT_FOLDER_TRASH = "TRASH";
		public const string STR_GOOGLE_VAULT_FOLDER_JUNK = "SPAM";
		/// <summary>
		/// Unlike the per-source sets, this set also names non-mail folders (Notes, Contacts,
		/// Tasks, Calendar, RSS Feeds), and its junk name is Junk E-Mail rather than the Junk used
		/// for IMAP.
		/// </summary>
		public const string STR_SPECIAL_FOLDER_INBOX = "Inbox";
		public const string STR_SPECIAL_FOLDER_NOTES = "Notes";
		public const string STR_SPECIAL_FOLDER_DRAFTS = "Drafts";
		public const string STR_SPECIAL_FOLDER_DELETED_ITEMS = "Deleted Items";
		public const string STR_SPECIAL_FOLDER_SENT_ITEMS = "Sent Items";
		public const string STR_SPECIAL_FOLDER_JUNK = "Junk E-Mail";
		public const string STR_SPECIAL_FOLDER_RSS = "RSS Feeds";   
		public const string STR_SPECIAL_FOLDER_CONTACTS = "Contacts";
		public const string STR_SPECIAL_FOLDER_TASKS = "Tasks";
		public const string STR_SPECIAL_FOLDER_CALENDAR = "Calendar";
		// Chilkat license key.
		public const string STR_CHILKAT = "CHILKAT_LICENSE_KEY_PLACEHOLDER";		
		/// <summary>
		/// 10485760 is 10 × 1,048,576 bytes, that is 10 MiB.
		/// </summary>
		public const int FILE_MEMORY_SIZE_LIMIT = 10485760;
		/// <summary>
		/// Quoted parts are literals in a .NET custom format string and HH is the 24-hour clock, so
		/// the output has the form _YYYY-MM-DDThh_mm_ss, with underscores where colons would
		/// normally be; Windows file names cannot contain colons.
		/// </summary>
		public const string DATE_FORMAT = "_yyyy'-'MM'-'dd'T'HH'_'mm'_'ss";
		public const int MAX_LOG_FILES = 9;

		//The maximum number of failed items allowed during an import mail migration
		public const int MAX_IMPORT_MAIL_FAILEDITEMCOUNT = 500;

		//The maximum number of failed items allowed during an import Google Drive/OneDrive migration
		public const int MAX_IMPORT_DOCUMENT_FAILEDITEMCOUNT = 500;

		//The maximum number of failed items allowed during an export mail migration
		public const int MAX_EXPORT_MAIL_FAILEDITEMCOUNT = 500;

		//The maximum number of failed items allowed during an export Google Drive/OneDrive migration
		public const int MAX_EXPORT_DOCUMENT_FAILEDITEMCOUNT = 500;

		private string mailFormat;
		private string domainNameBeforeMigration;
		private MigrationPlatformImport migrationPlatformImport;
		/// <summary>
		/// {0} takes the Drive file or folder ID when the template is formatted with string.Format.
		/// </summary>
		public const string GOOGLE_DRIVE_OPEN_FILE_FOLDER_URI = "https://drive.google.com/open?id={0}";
		public const string OAUTH_REDIRECT_URI_DESKTOP = "https://auth.example/callback";
		/// <summary>
		/// {0} takes the client ID and {1} the PKCE code challenge, which
		/// code_challenge_method=S256 defines as the base64url SHA-256 of the verifier;
		/// token_access_type=offline asks Dropbox to issue a refresh token as well.
		/// </summary>
		public const string DROPBOX_AUTH_URL = "https://www.dropbox.com/oauth2/authorize?response_type=code&token_access_type=offline&client_id={0}&code_challenge_method=S256&code_challenge={1}";
		public const string DROPBOX_CLIENT_ID = "DROPBOX_CLIENT_ID_PLACEHOLDER";
		/// <summary>
		/// {0} is the redirect URI, {1} the client ID and {2} the box_login value; the redirect URI
		/// lands inside the query string, so an unescaped &amp; or ? in it would split off into a
		/// separate parameter.
		/// </summary>
		public const string BOX_AUTH_URL = "https://app.box.com/api/oauth2/authorize?response_type=code&redirect_uri={0}&client_id={1}&box_login={2}";
		/// <summary>
		/// The OAuth token endpoint, where the authorization code obtained through BOX_AUTH_URL is
		/// exchanged for tokens.
		/// </summary>
		public const string BOX_TOKEN_URL = "https://app.box.com/api/oauth2/token";

		private int _exportedMessageCounter;
		/// <summary>
		/// These three maps index SharePoint UserConfiguration entries by target email or source
		/// identifier and start as null. Dictionary.Add throws on a duplicate key, while the
		/// indexer overwrites, and a null key is rejected either way.
		/// </summary>
		private Dictionary<string, UserConfiguration> sharePointUserConfigurationMapTargetEmailToSource;
		private Dictionary<string, UserConfiguration> sharePointUserConfigurationMapSourceIdentifierToTargetSource;
		private Dictionary<string, UserConfiguration> sharePointUserConfigurationMapTargetEmailToTargetSource;
		/// <summary>
		/// The list of SharePoint source users kept alongside the maps; it is also null until
		/// assigned.
		/// </summary>
		private List<UserConfiguration> sharePointSourceUsers;

		/// <summary>
		/// Workspace and personal Google accounts each get their own authentication method setting,
		/// so the two can differ within one configuration.
		/// </summary>
		private GoogleAuthenticationMethod fileMigrationWorkspaceAuthMethod;
		private GoogleAuthenticationMethod fileMigrationPersonalAuthMethod;

		/// <summary>
		/// From here on, unassigned bool fields start false, int and long fields 0, and enum fields
		/// the value 0, which need not be a named member of the enum.
		/// </summary>
		private ConnectionProtocol fileSdkConnectionProtocol;
		private bool fileAllowNonPagedUsers;
		private bool fileUseGoogleGmailApi;
		private O365Plan fileTargetO365Plan;
		private bool fileIncludePublicFolders;
		private bool fileIncludeMailFolderTrash;

		private AzureEnvironment fileAzureEnvironment;
		private bool fileSkipDocuments;
		private bool fileMigrateAllDocuments;

		private SharePointMigrationApiStorage fileSharePointMigrationApiStorage;
		private bool fileMigrateDocuments;

		private bool fileShareCount;
		private bool enablePerformanceCounters;
		private OfficeAppointmentBodyType fileAppointmentBodyType;
		private O365Plan fileSourceO365Plan;
		private bool filePreserveMimeContent;
		private bool fileSourceGoSdkAllowNonPagedUsers;
		private AzureEnvironment fileSourceAzureEnvironment;
		private bool fileFlag01;

		private RecoverableItemsMigration fileRecoverableItemsMigration;
		private bool fileMigrateMail;
		private bool fileMigrateFolderRetention;
		private bool fileMigrationToPersonal;
		private string fileUniqueProcessId;
		private string fileLocalFile1234EncryptionKey;

		private bool fileFullImportFailed;

		/// <summary>
		/// By default up to 10 Google Vault downloads may run at once against only 2 exports at
		/// once.
		/// </summary>
		public const int DEFAULT_GOOGLE_VAULT_EXPORT_CONCURRENT_DOWNLOAD_LIMIT = 10;
		public const int DEFAULT_GOOGLE_VAULT_EXPORT_CONCURRENT_EXPORT_LIMIT = 2;
		/// <summary>
		/// const is allowed on an enum-typed field because enum values are compile-time constants.
		/// </summary>
		public const GoogleVaultSemaphoreDatastoreMethod DEFAULT_GOOGLE_VAULT_SEMAPHORE_DATASTORE_METHOD = GoogleVaultSemaphoreDatastoreMethod.SQLServer;

		private bool fileLogUserAuthorization;

		/// <summary>
		/// The general delta switch and the four per-type switches for mail, calendar, contacts and
		/// documents are stored separately, so nothing here keeps them consistent with each other.
		/// </summary>
		private bool fileIsDelta;
		private bool fileIsDeltaMail;
		private bool fileIsDeltaCalendar;
		private bool fileIsDeltaContacts;
		private bool fileIsDeltaDocuments;
		private bool fileFlag02;
		private TeamsApiLicensingModelType fileTeamsApiLicensingModelType;
		private bool fileFlag03;
		private GoogleAuthenticationMethod fileGoogleAuthenticationMethod1;
		private bool fileFlag04;
		private GoogleAuthenticationMethod fileGoogleAuthenticationMethod2;
		private bool fileFlag05;
		private bool fileFlag06;
		private ExchangeCredentialMethod fileExchangeCredentialMethod1;
		private ExchangeCredentialMethod fileExchangeCredentialMethod2;
		private IntermediateMailStorage fileIntermediateMailStorage;
		private ExchangeWSAuthenticationMethod fileExchangeWSAuthenticationMethod1;
		private ExchangeWSAuthenticationMethod fileExchangeWSAuthenticationMethod2;
		private bool fileFlag07;
		private bool fileFlag08;
		/// <summary>
		/// fileValue01, fileValue02, fileValue03 and fileValue05 are int while fileValue04 is long,
		/// so only fileValue04 can hold values above int.MaxValue.
		/// </summary>
		private int fileValue01;
		private bool fileFlag09;
		private bool fileFlag10;
		private bool fileFlag11;
		private FileSystemArchiveFormatType fileFileSystemArchiveFormatType;
		private MigrationFolders fileMigrationFolders;
		private bool fileFlag12;
		private bool fileFlag13;
		private OwnedAppointmentsOnlyMigration fileOwnedAppointmentsOnlyMigration;
		private bool fileFlag14;
		private bool fileFlag15;
		private NonMatchedAddressReplacementBehaviour fileNonMatchedAddressReplacementBehaviour;
		private bool fileFlag16;
		private bool fileFlag17;
		private bool fileFlag18;
		private bool fileFlag19;
		private bool fileFlag20;
		private AppointmentPrivacy fileAppointmentPrivacy;
		private bool fileFlag21;
		private bool fileFlag22;
		private int fileValue02;
		private bool fileFlag23;
		private bool fileFlag24;
		private int fileValue03;
		private ArchiveMigration fileArchiveMigration1;
		private bool fileFlag25;
		private bool fileFlag26;
		private bool fileFlag27;
		private ProxyType fileProxyType;
		private bool fileFlag28;
		private bool fileFlag29;
		private bool fileFlag30;
		private bool fileFlag31;
		private bool fileFlag32;
		private bool fileFlag33;
		private bool fileFlag34;
		private MessageExportMethod fileMessageExportMethod;
		private bool fileFlag35;
		private bool fileFlag36;
		private LanguagePreference fileLanguagePreference;
		private bool fileFlag37;
		private bool fileFlag38;
		private ArchiveMigration fileArchiveMigration2;
		/// <summary>
		/// Three independent NotesNameResolution settings; setting one does not change the other
		/// two.
		/// </summary>
		private NotesNameResolution fileNotesNameResolution1;
		private NotesNameResolution fileNotesNameResolution2;
		private NotesNameResolution fileNotesNameResolution3;
		private bool fileFlag39;
		private bool fileFlag40;
		private FileSystemArchiveDestinationFolderType fileFileSystemArchiveDestinationFolderType;
		private bool fileFlag41;
		private StubArchiveType fileStubArchiveType1;
		private StubArchiveType fileStubArchiveType2;
		private PrimaryContactType filePrimaryContactType;
		private bool fileFlag42;
		private bool fileFlag43;
		private bool fileFlag44;
		private bool fileFlag45;
		private bool fileFlag46;
		private bool fileFlag47;
		private bool fileFlag48;
		private ReportFormatType fileReportFormatType;
		/// <summary>
		/// The string fields fileText01 to fileText03 start as null, not as empty strings, so code
		/// that reads them must allow for null.
		/// </summary>
		private string fileText01;
		private bool fileFlag49;
		private bool fileFlag50;
		private bool fileFlag51;
		private bool fileFlag52;
		private bool fileFlag53;
		private bool fileFlag54;
		private bool fileFlag55;
		private RecoverableItemsDestination fileRecoverableItemsDestination;
		private bool fileFlag56;
		private bool fileFlag57;
		private bool fileFlag58;
		private bool fileFlag59;
		private bool fileFlag60;
		private bool fileFlag61;
		private bool fileFlag62;
		private bool fileFlag63;
		private bool fileFlag64;
		private bool fileFlag65;
		private TimePeriod fileTimePeriod;
		private bool fileFlag66;
		private bool fileFlag67;
		private bool fileFlag68;
		private bool fileFlag69;
		private bool fileFlag70;
		private DocumentFilterDateType fileDocumentFilterDateType;
		private bool fileFlag71;
		private bool fileFlag72;
		/// <summary>
		/// Two separate DocumentEmailSharingType settings, each held independently.
		/// </summary>
		private DocumentEmailSharingType fileDocumentEmailSharingType1;
		private DocumentEmailSharingType fileDocumentEmailSharingType2;
		private string fileText02;
		private bool fileFlag73;
		private bool fileFlag74;
		private bool fileFlag75;
		private bool fileFlag76;
		private bool fileFlag77;
		private bool fileFlag78;
		private bool fileFlag79;
		private bool fileFlag80;
		private long fileValue04;
		private bool fileFlag81;
		private bool fileFlag82;
		private bool fileFlag83;
		private bool fileFlag84;
		private bool fileFlag85;
		private bool fileFlag86;
		private bool fileFlag87;
		private bool fileFlag88;
		private bool fileFlag89;
		private bool fileFlag90;
		private bool fileFlag91;
		private bool fileFlag92;
		private GoogleSharedDriveFolderPermissionsModel fileGoogleSharedDriveFolderPermissionsModel;
		private GoogleSharedDriveDomainMigrationOperation fileGoogleSharedDriveDomainMigrationOperation;
		private bool fileFlag93;
		private bool fileFlag94;
		private bool fileFlag95;
		private bool fileFlag96;
		private bool fileFlag97;
		private int fileValue05;
		private bool fileFlag98;
		private bool fileFlag99;
		private bool fileFlag100;
		private bool fileFlag101;
		private bool fileFlag102;
		private bool fileFlag103;
		private bool fileFlag104;
		private bool fileFlag105;
		private bool fileFlag106;
		private Guid fileIdentifier;
		private bool fileFlag107;
		/// <summary>
		/// fileMigrationType holds the MigrationType value 0 until it is set.
		/// </summary>
		private MigrationType fileMigrationType;
		private string fileText03;
		private bool fileFlag108;
		/// <summary>
		/// Like every field above it, fileFolderContext keeps its type's default until another
		/// member of the class assigns it.
		/// </summary>
		private FolderContext fileFolderContext;
	}
}
