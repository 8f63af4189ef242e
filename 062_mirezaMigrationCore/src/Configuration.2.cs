/*
 * Holds the migration-wide defaults as field initializers, grouped by source or target system and
 * by Import/Export direction, and turns the selected platforms into one bucket or domain string
 * for each side. The constructor body runs after every initializer, overrides three flags and then
 * calls InitStorageContext, so that call sees the full set of defaults. ImportBucket, ImportDomain
 * and ExportDomain branch on MigrationPlatformImport or MigrationPlatform and read the matching
 * per-platform setting. Two lookups find a user's UserConfiguration: one scans the resolved list
 * on every call with a case-sensitive name match, the other builds a lower-cased dictionary once
 * and reuses it.
 */
using mireza.Common;
using mireza.Migration.Core.ConfigSection;
using mireza.Migration.Core.ConfigSection.PartialMigration;
using mireza.Migration.Core.Enums;
using Newtonsoft.Json;
using NLog;
using SimpleImpersonation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml.Serialization;

namespace mireza.Migration.Core
{
    /// <summary>
    ///     Holds the 'global' settings for the migration, which are copied to individual user level
    ///     settings during the migration
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// Graph application permission names kept as one static list shared by the whole process;
        /// readonly fixes only the reference, so adding to or removing from this list changes it
        /// for every Configuration at once.
        /// </summary>
        public static readonly List<string> GraphApplicationPermissions = new List<string>
        {
            "Calendars.ReadWrite"
            , "Calendars.ReadWrite.Shared"
            , "ChannelMessage.Read.All"
            , "Chat.Read.All"
            , "Chat.ReadBasic.All"
            , "Chat.ReadWrite.All"
            , "Contacts.ReadWrite"

// ReSharper disable once StringLiteralTypo
            , "Directory.Read.All"
            , "Files.Read.All"
            , "Files.ReadWrite.All"
            , "Group.Create"

// ReSharper disable once StringLiteralTypo
            , "Group.Read.All"
        };
        /// <summary>
        /// One logger named "Configuration", shared by all instances because it is static.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetLogger("Configuration");

        /// <summary>
        /// Translates the migration's own DebugLevel into an NLog LogLevel. Two names differ
        /// (Warning becomes Warn, Verbose becomes Trace), so matching by name would not work. A
        /// DebugLevel member without an entry here makes an indexer lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<DebugLevel, LogLevel> debugLevelToNLogLevel = new Dictionary
            <DebugLevel, LogLevel>
        {
            {DebugLevel.Off, LogLevel.Off},
            {DebugLevel.Error, LogLevel.Error},
            {DebugLevel.Warning, LogLevel.Warn},
            {DebugLevel.Information, LogLevel.Info},
            {DebugLevel.Debug, LogLevel.Debug},
            {DebugLevel.Verbose, LogLevel.Trace}
        };

        private Version _version = new Version(0, 0, 0, 0);
        /// <summary>
        /// A new configuration starts in the Bulk phase.
        /// </summary>
        private MigrationPhase _migrationPhase = MigrationPhase.Bulk;
        /// <summary>
        /// DateTimeUtility.EpochTime stands for a migration that has not recorded a start yet.
        /// </summary>
        private DateTime _lastMigrationStartTime = DateTimeUtility.EpochTime;
        /// <summary>
        /// readonly, so it can be set only here or in a constructor; 17500000 is about 16.7 MiB if
        /// read as bytes (17500000 / 1048576 ≈ 16.69).
        /// </summary>
        private readonly int _maximumMessageSize = 17500000;
        /// <summary>
        /// 3600000 equals one hour when read as milliseconds (3600 × 1000).
        /// </summary>
        private int _tokenRefreshInterval = 3600000;
        /// <summary>
        /// Each list default is a new instance per Configuration, so two configurations never share
        /// recipients, folders or mappings through these fields.
        /// </summary>
        private List<string> _notificationEmailAddresses = new List<string>();
        private string _notificationSubject = string.Empty;
        /// <summary>
        /// Global retry and thread defaults; the mail (10), document (20) and user (20) thread
        /// counts below are separate fields with their own defaults.
        /// </summary>
        private int _maximumRetryCount = 3;
        private int _maximumThreadCount = 50;
        private string _secureDataKey = string.Empty;
        /// <summary>
        /// Exposed only through the get-only EncryptSecureData property further down.
        /// </summary>
        private bool _encryptSecureData = true;
        /// <summary>
        /// Per-user settings; both user lookups at the end search this list through
        /// UserConfigurations.
        /// </summary>
        private List<UserConfiguration> _userConfigurations = new List<UserConfiguration>();
        private string _reportFolder = "UNREADABLE_01";
        private string _reportFileName = "UNREADABLE_02";
        private string _smtpServer = string.Empty;
        private string _smtpUserName = string.Empty;
        private string _smtpPassword = string.Empty;
        private string _smtpFromAddress = string.Empty;
        private string _smtpToAddress = string.Empty;
        private string _smtpSubject = string.Empty;
        private int _mailThreadCount = 10;
        private int _documentThreadCount = 20;
        private int _userThreadCount = 20;
        private bool _enableLogging = true;
        private string _proxyServer = string.Empty;
        private string _proxyUserName = string.Empty;
        private string _proxyPassword = string.Empty;
        private int _proxyTimeout = 120000;
        private string _gmailDomain = string.Empty;
        private string _gmailAdminUser = string.Empty;
        private string _gmailServiceAccount = string.Empty;
        private ConnectionProtocol _serverConnectionProtocol = ConnectionProtocol.Secure;
        private string _serverAddress = string.Empty;
        private int _serverPort = 80;
        private string _serverUserName = string.Empty;
        private string _serverPassword = string.Empty;
        private string _serverDomain = string.Empty;
        private string _groupWiseServerAddress = string.Empty;
        private string _groupWiseTrustedAppName = string.Empty;
        private string _groupWiseTrustedAppKey = string.Empty;
        private int _groupWisePort = 1677;
        private int _groupWiseAdminPort = 9710;
        private string _groupWiseAdminUser = string.Empty;
        private string _groupWiseAdminPassword = string.Empty;
        private string _groupWiseDomain = string.Empty;
        private string _groupWisePostOffice = string.Empty;
        private string _groupWiseArchivePath = string.Empty;
        private string _groupWiseAddressBook = string.Empty;
        private string _notesServerAddress = string.Empty;
        private string _notesUserName = string.Empty;
        private string _notesPassword = string.Empty;
        private string _notesIdFile = string.Empty;
        private string _notesMailFolder = "UNREADABLE_03";
        private string _notesFolderSeparator = "UNREADABLE_04";
        private string _notesDataPath = string.Empty;
        private List<string> _notesExcludedFolders = new List<string> { "UNREADABLE_05", "UNREADABLE_06", "UNREADABLE_07" };
        private string _notesInboxFolderName = "UNREADABLE_08";
        private string _impersonationUserName = string.Empty;
        private string _impersonationPassword = string.Empty;
        private LogonType _impersonationLogonType = LogonType.Interactive;
        private string _impersonationDomain = string.Empty;
        private string _scalixServerNames = string.Empty;
        private string _scalixAdminUser = string.Empty;
        private int _scalixThreadCount = 10;
        private int _scalixPageSize = 1000;
        /// <summary>
        /// Import-side Exchange Web Services settings. The Export-suffixed fields further down keep
        /// their own values, so the two sides can point at different servers or tenants.
        /// </summary>
        private ExchangeVersion _exchangeWsVersion = ExchangeVersion.Office365;
        private string _exchangeWsServiceUrl = "UNREADABLE_09";
        private string _exchangeWsDomainName = string.Empty;
        private string _exchangeWsUserName = string.Empty;
        private string _exchangeWsPassword = string.Empty;
        private string _exchangeWsServer = string.Empty;
        private string _exchangeWsTenantId = string.Empty;
        private string _exchangeWsApplicationId = string.Empty;
        private string _exchangeWsLoginUrl = "UNREADABLE_10";
        private string _exchangeWsGraphUrl = "UNREADABLE_10";
        private string _exchangeWsCertificatePath = string.Empty;
        private string _exchangeWsCertificatePassword = string.Empty;
        private string _exchangeWsImpersonationUser = string.Empty;
        private int _exchangeWsPageSize = 999;
        private int _exchangeWsTimeout = 1800000;
        private int _exchangeWsThreadCount = 10;
        private string _exchangeWsPublicFolderRoot = string.Empty;
        private int _exchangeWsMaximumRetries = 10;
        /// <summary>
        /// Kept as a long; 120000 is two minutes when read as milliseconds.
        /// </summary>
        private long _exchangeWsRetryDelay = 120000L;
        private int _exchangeWsUploadTimeout = 1200000;
        private string _exchangeWsAutodiscoverUrl = string.Empty;
        private string _exchangeWsArchiveFolder = string.Empty;
        private DocumentVersions _documentVersions = DocumentVersions.Five;
        private bool _migrateDocumentPermissions = true;
        private int _documentBatchSize = 250;
        /// <summary>
        /// 262144000 = 250 × 1048576, that is 250 MiB when counted in bytes.
        /// </summary>
        private long _maximumDocumentSize = 262144000L;
        private string _sharePointUserName = string.Empty;
        private string _sharePointPassword = string.Empty;
        private int _sharePointRetryCount = 3;
        private int _sharePointThreadCount = 20;
        private string _oneDriveUserName = string.Empty;
        private string _oneDrivePassword = string.Empty;
        private int _oneDriveRetryCount = 3;
        private int _oneDriveThreadCount = 20;
        private int _graphThreadCount = 10;
        private int _graphTimeout = 1800000;
        private bool _graphUseBatching = true;
        private int _graphRetryDelay = 180000;
        private string _teamsOwner = string.Empty;
        private bool _teamsMigrateChannels = true;
        private bool _teamsMigrateChat = true;
        private bool _teamsMigrateFiles = true;
        private string _teamsTenantId = string.Empty;
        private string _teamsApplicationId = string.Empty;
        private bool _teamsCreateTeams = true;
        /// <summary>
        /// Export-direction Exchange Web Services settings, mirroring the import block above field
        /// for field.
        /// </summary>
        private ExchangeVersion _exchangeWsVersionExport = ExchangeVersion.Office365;
        private string _exchangeWsServiceUrlExport = "UNREADABLE_09";
        private string _exchangeWsDomainNameExport = string.Empty;
        private string _exchangeWsUserNameExport = string.Empty;
        private string _exchangeWsPasswordExport = string.Empty;
        private string _exchangeWsServerExport = string.Empty;
        private string _exchangeWsLoginUrlExport = "UNREADABLE_10";
        private string _exchangeWsCertificatePathExport = string.Empty;
        private string _exchangeWsCertificatePasswordExport = string.Empty;
        private string _exchangeWsImpersonationUserExport = string.Empty;
        private int _exchangeWsPageSizeExport = 999;
        private int _exchangeWsTimeoutExport = 1800000;
        private int _exchangeWsThreadCountExport = 10;
        private string _exchangeWsPublicFolderRootExport = string.Empty;
        private string _exchangeWsTenantIdExport = string.Empty;
        private string _exchangeWsApplicationIdExport = string.Empty;
        private int _exchangeWsMaximumRetriesExport = 10;
        /// <summary>
        /// Export retry delay; 1200000 is twenty minutes when read as milliseconds.
        /// </summary>
        private long _exchangeWsRetryDelayExport = 1200000L;
        private int _exchangeWsDownloadTimeoutExport = 1200000;
        private string _exchangeWsAutodiscoverUrlExport = string.Empty;
        private string _exchangeWsArchiveFolderExport = string.Empty;
        private int _googleThreadCount = 10;
        private int _googleTimeout = 1800000;
        private string _googleAdminUser = string.Empty;
        private int _googleBatchSize = 500;
        private bool _googleUseServiceAccount = true;
        private string _googleDocumentFolderName = "UNREADABLE_11";
        private DocumentEmailSharingType _googleDocumentSharingType = DocumentEmailSharingType.Share;
        private string _imapServerAddressImport = string.Empty;
        /// <summary>
        /// 143 is the standard IMAP port. The Import-suffixed IMAP fields are separate from the
        /// unsuffixed block below.
        /// </summary>
        private int _imapPortImport = 143;
        private string _imapAdminUserImport = string.Empty;
        private string _imapAdminPasswordImport = string.Empty;
        private ImapAuthentication _imapAuthenticationImport = ImapAuthentication.UserCredentials;
        private string _imapFolderPrefixImport = string.Empty;
        private string _imapFolderSeparatorImport = string.Empty;
        /// <summary>
        /// These IMAP timeouts are 30, far smaller than the six- and seven-digit timeouts
        /// elsewhere, so they are on a different scale; keep the unit their reader expects when
        /// changing them.
        /// </summary>
        private int _imapConnectionTimeoutImport = 30;
        private int _imapCommandTimeoutImport = 30;
        /// <summary>
        /// Unsuffixed IMAP settings; the ImapServerAddress property is what ExportDomain returns
        /// for the Imap platform.
        /// </summary>
        private string _imapServerAddress = string.Empty;
        private int _imapPort = 143;
        private string _imapAdminUser = string.Empty;
        private string _imapAdminPassword = string.Empty;
        private ImapAuthentication _imapAuthentication = ImapAuthentication.UserCredentials;
        private string _imapFolderPrefix = string.Empty;
        private string _imapFolderSeparator = string.Empty;
        private int _imapConnectionTimeout = 30;
        private int _imapCommandTimeout = 30;
        private string _oracleCommunicationsServerAddress = string.Empty;
        private string _oracleCommunicationsAdminUser = string.Empty;
        private int _oracleCommunicationsThreadCount = 10;
        private string _zimbraServerAddress = string.Empty;
        private string _zimbraDomain = string.Empty;
        private List<string> _zimbraExcludedFolders = new List<string> { "UNREADABLE_12", "UNREADABLE_13", "UNREADABLE_14", "UNREADABLE_15", "UNREADABLE_16" };
        private string _zimbraAdminUser = string.Empty;
        private ConnectionProtocol _zimbraMailConnectionProtocol = ConnectionProtocol.Secure;
        private ConnectionProtocol _zimbraAdminConnectionProtocol = ConnectionProtocol.Secure;
        /// <summary>
        /// 443 is the standard HTTPS port. The admin and mail ports are set apart from the two
        /// ConnectionProtocol fields above, so changing a protocol does not change a port.
        /// </summary>
        private int _zimbraAdminPort = 7071;
        private int _zimbraMailPort = 443;
        private string _zimbraAdminPassword = string.Empty;
        private string _zimbraPreAuthKey = string.Empty;
        private string _zimbraArchivePath = string.Empty;
        private string _zimbraCosName = string.Empty;
        /// <summary>
        /// 1800000 is 30 minutes when read as milliseconds, the same default used by most other
        /// service timeouts here.
        /// </summary>
        private int _zimbraTimeout = 1800000;
        private string _boxClientId = string.Empty;
        private string _boxClientSecret = string.Empty;
        private string _boxEnterpriseId = string.Empty;
        private int _boxThreadCount = 10;
        private string _dropboxApplicationKey = string.Empty;
        private string _dropboxApplicationSecret = string.Empty;
        private int _dropboxPageSize = 1000;
        private string _sharePointOnPremiseDomainNameExport = string.Empty;
        private string _sharePointOnPremiseUserNameExport = string.Empty;
        private string _sharePointOnPremisePasswordExport = string.Empty;
        private int _sharePointOnPremiseThreadCountExport = 10;
        private int _sharePointOnPremiseTimeoutExport = 1800000;
        private string _sharePointDocumentLibraryName = "UNREADABLE_17";
        private string _googleExportDomain = string.Empty;
        private string _googleExportAdminUser = string.Empty;
        private string _googleExportServiceAccount = string.Empty;
        private string _googleExportCertificatePath = string.Empty;
        private string _googleExportCertificatePassword = string.Empty;
        private string _googleExportCustomerId = string.Empty;
        private string _googleExportClientId = string.Empty;
        private string _googleExportClientSecret = string.Empty;
        private string _googleExportRefreshToken = string.Empty;
        private string _googleExportProjectId = string.Empty;
        private int _googleExportThreadCount = 10;
        private int _googleExportTimeout = 1800000;
        private string _googleExportDocumentFolder = string.Empty;
        private int _googleExportBatchSize = 500;
        private DocumentEmailSharingType _googleExportDocumentSharingType = DocumentEmailSharingType.Share;
        private bool _googleExportIncludeSharedDrives = true;
        /// <summary>
        /// Vault matter ids start empty and must be supplied by configuration.
        /// </summary>
        private List<string> _googleVaultMatterIds = new List<string>();
        private GoogleVaultExportPartitionSizes _googleVaultPartitionSize = GoogleVaultExportPartitionSizes.All;
        private GoogleVaultExportDataScopeTypes _googleVaultDataScope = GoogleVaultExportDataScopeTypes.AllData;
        private int _googleVaultThreadCount = 10;
        private string _googleVaultMatterName = string.Empty;
        private string _googleVaultBucketName = string.Empty;
        private string _googleVaultDownloadPath = string.Empty;
        /// <summary>
        /// Number of Vault exports run at the same time, 2 by default.
        /// </summary>
        private int _googleVaultConcurrentExports = 2;
        private GoogleVaultSemaphoreDatastoreMethod _googleVaultSemaphoreDatastoreMethod = GoogleVaultSemaphoreDatastoreMethod.SQLServer;
        private int _googleVaultPollingInterval = 10;
        private string _googleVaultExportFormat = "UNREADABLE_18";
        private string _googleVaultArchiveFolderName = "UNREADABLE_19";
        private GoogleVaultArchiveDestinationFolderType _googleVaultArchiveDestinationFolderType = GoogleVaultArchiveDestinationFolderType.EmailLabel;
        private bool _googleVaultIncludeDrafts = true;
        private List<string> _googleVaultExcludedLabels = new List<string> { "UNREADABLE_20", "UNREADABLE_21", "UNREADABLE_22", "UNREADABLE_23" };
        private ExportChatMessage _exportChatMessage = ExportChatMessage.Email;
        private bool _googleVaultDeleteExports = true;
        /// <summary>
        /// 600000 is ten minutes when read as milliseconds.
        /// </summary>
        private int _googleVaultExportTimeout = 600000;
        private bool _azureStorageCompressData = true;
        private string _azureStorageAccountNameImport = string.Empty;
        private string _azureStorageAccountKeyImport = string.Empty;
        private string _azureStorageContainerNameImport = string.Empty;
        private string _azureStorageDomainNameImport = string.Empty;
        /// <summary>
        /// 214748364800 = 200 × 1073741824, that is 200 GiB when counted in bytes.
        /// </summary>
        private long _azureStorageMaximumSizeImport = 214748364800L;
        private bool _azureStorageOverwriteImport = true;
        private string _azureStorageAccountNameExport = string.Empty;
        private string _azureStorageAccountKeyExport = string.Empty;
        private string _azureStorageContainerNameExport = string.Empty;
        private string _azureStorageDomainNameExport = string.Empty;
        private string _azureStorageSasTokenExport = string.Empty;
        private string _azureStoragePathExport = string.Empty;
        private string _azureStorageSasTokenImport = string.Empty;
        private string _azureStoragePathImport = string.Empty;
        private int _azureStoragePageSize = 1000;
        private string _googleCloudStorageProjectIdImport = string.Empty;
        private string _googleCloudStorageServiceAccountImport = string.Empty;
        private string _googleCloudStorageBucketNameImport = string.Empty;
        private string _googleCloudStorageDomainNameImport = string.Empty;
        private string _googleCloudStorageCertificatePathImport = string.Empty;
        private string _googleCloudStorageCertificatePasswordImport = string.Empty;
        private string _googleCloudStoragePathImport = string.Empty;
        private string _googleCloudStorageJsonKeyImport = string.Empty;
        private string _googleCloudStorageRegionImport = string.Empty;
        /// <summary>
        /// 5497558138880 = 5 × 1099511627776, that is 5 TiB when counted in bytes.
        /// </summary>
        private long _googleCloudStorageMaximumSizeImport = 5497558138880L;
        private bool _googleCloudStorageOverwriteImport = true;
        private string _googleCloudStorageProjectIdExport = string.Empty;
        private string _googleCloudStorageServiceAccountExport = string.Empty;
        private string _googleCloudStorageBucketNameExport = string.Empty;
        private string _googleCloudStorageDomainNameExport = string.Empty;
        private string _googleCloudStorageCertificatePathExport = string.Empty;
        private string _googleCloudStorageCertificatePasswordExport = string.Empty;
        private string _googleCloudStoragePathExport = string.Empty;
        private int _googleCloudStoragePageSize = 1000;
        private string _amazonStorageAccessKeyImport = string.Empty;
        private string _amazonStorageSecretKeyImport = string.Empty;
        private string _amazonStorageBucketNameImport = string.Empty;
        private string _amazonStorageDomainNameImport = string.Empty;
        private string _amazonStorageRegionImport = string.Empty;
        private string _amazonStoragePathImport = string.Empty;
        private string _amazonStorageServiceUrlImport = string.Empty;
        private string _amazonStorageKmsKeyImport = string.Empty;
        /// <summary>
        /// 5368709120 = 5 × 1073741824, that is 5 GiB when counted in bytes.
        /// </summary>
        private long _amazonStorageMaximumSizeImport = 5368709120L;
        private bool _amazonStorageOverwriteImport = true;
        private string _amazonStorageAccessKeyExport = string.Empty;
        private string _amazonStorageSecretKeyExport = string.Empty;
        private string _amazonStorageBucketNameExport = string.Empty;
        private string _amazonStorageDomainNameExport = string.Empty;
        private string _amazonStorageRegionExport = string.Empty;
        private string _amazonStoragePathExport = string.Empty;
        private int _amazonStoragePageSize = 1000;
        private string _amazonStorageServiceUrlExport = string.Empty;
        /// <summary>
        /// The nested setting groups are created here, so they are non-null on a fresh instance and
        /// callers can read their members without a null check.
        /// </summary>
        private Deprovisioning _deprovisioning = new Deprovisioning();
        private MaasSettings _maasSettings = new MaasSettings();
        private BackupRestoreSettings _backupRestoreSettings = new BackupRestoreSettings();
        private PartialMigration _partialMigration = new PartialMigration();
        private string _mailArchivePath = string.Empty;
        private string _mailArchiveFormat = string.Empty;
        private string _pstPath = string.Empty;
        private bool _pstIncludeSubFolders = true;
        private bool _pstCreateFolders = true;
        private string _fileSystemPath = string.Empty;
        private bool _fileSystemIncludeSubFolders = true;
        private bool _fileSystemPreserveDates = true;
        private string _migrationDescription = string.Empty;
        private string _migrationFolderName = "UNREADABLE_24";
        private MigrationPlatformExport _migrationPlatform = MigrationPlatformExport.GoogleAppsMigration;
        private bool _migrateMail = true;
        private List<string> _includedFolders = new List<string>();
        private List<string> _excludedFolders = new List<string>();
        /// <summary>
        /// Mail, calendar, contact and document items each have their own From/To pair, all with
        /// the same defaults; when changing one end, keep From earlier than To.
        /// </summary>
        private DateTime _mailFromDate = new DateTime(2000, 1, 1);
        private DateTime _calendarFromDate = new DateTime(2000, 1, 1);
        private DateTime _contactFromDate = new DateTime(2000, 1, 1);
        private DateTime _documentFromDate = new DateTime(2000, 1, 1);
        private DateTime _mailToDate = new DateTime(2050, 1, 1);
        private DateTime _calendarToDate = new DateTime(2050, 1, 1);
        private DateTime _contactToDate = new DateTime(2050, 1, 1);
        private DateTime _documentToDate = new DateTime(2050, 1, 1);
        /// <summary>
        /// Items per batch, 500 by default; the document, database and Notes batch sizes are
        /// separate fields.
        /// </summary>
        private int _itemBatchSize = 500;
        private string _archiveFormat = "UNREADABLE_18";
        private List<NameValueStringPair> _folderMappings = new List<NameValueStringPair>();
        private string _folderPrefix = string.Empty;
        private bool _migrateCalendar = true;
        private bool _migrateContacts = true;
        private bool _migrateTasks = true;
        private bool _migrateNotes = true;
        private bool _migrateDocuments = true;
        private bool _migrateGroups = true;
        private AddressBookMigration _groupWiseAddressBookMigration = AddressBookMigration.PersonalFrequent;
        /// <summary>
        /// Default GroupWise folder mappings. The first two entries share one Value, so two source
        /// names map onto the same target.
        /// </summary>
        private List<NameValueStringPair> _groupWiseFolderMappings = new List<NameValueStringPair>
        {
            new NameValueStringPair { Name = "UNREADABLE_25", Value = "UNREADABLE_26" },
            new NameValueStringPair { Name = "UNREADABLE_27", Value = "UNREADABLE_26" },
            new NameValueStringPair { Name = "UNREADABLE_28", Value = "UNREADABLE_29" }
        };
        private string _groupWiseArchiveFolder = string.Empty;
        private string _groupWiseArchiveLabel = string.Empty;
        private string _groupWiseArchiveUser = string.Empty;
        private bool _groupWiseMigrateArchives = true;
        private string _groupWiseArchiveLabelName = "UNREADABLE_30";
        private GroupWiseArchiveNaming _groupWiseArchiveNaming = GroupWiseArchiveNaming.LabelAndFolderStructure;
        private bool _groupWiseMigrateProxies = true;
        private bool _groupWiseMigrateRules = true;
        /// <summary>
        /// 524288000 = 500 × 1048576, that is 500 MiB when counted in bytes.
        /// </summary>
        private int _maximumAttachmentSize = 524288000;
        /// <summary>
        /// Information is the default, which debugLevelToNLogLevel turns into LogLevel.Info.
        /// </summary>
        private DebugLevel _debugLevel = DebugLevel.Information;
        private StorageLocation _storageLocation = StorageLocation.FileSystem;
        private string _storagePath = string.Empty;
        private bool _logToFile = true;
        private string _logFileName = "UNREADABLE_31";
        private int _logRetentionDays = 10;
        private int _notesBatchSize = 250;
        private bool _notesMigrateArchives = true;
        private bool _notesMigrateAttachments = true;
        private NotesSentItemsDestination _notesSentItemsDestination = NotesSentItemsDestination.SentItemsFolder;
        private bool _notesMigrateFolders = true;
        private bool _notesMigrateRooms = true;
        private AddressBookMigration _notesAddressBookMigration = AddressBookMigration.PersonalFrequent;
        private bool _notesMigrateCalendar = true;
        private string _notesIdPassword = string.Empty;
        private List<NameValueStringPair> _notesFolderMappings = new List<NameValueStringPair>();
        private List<NameValueStringPair> _notesFieldMappings = new List<NameValueStringPair>();
        private string _notesArchiveFolderName = "UNREADABLE_32";
        private string _notesArchiveFolderSeparator = "UNREADABLE_04";
        private string _notesAllDocumentsFolderName = "UNREADABLE_33";
        private List<string> _notesExcludedViews = new List<string> { "UNREADABLE_34", "UNREADABLE_35", "UNREADABLE_36", "UNREADABLE_37" };
        private List<string> _notesInboxFolders = new List<string> { "UNREADABLE_38" };
        private List<string> _notesSentFolders = new List<string> { "UNREADABLE_39" };
        private List<string> _notesDraftsFolders = new List<string> { "UNREADABLE_40" };
        private List<string> _notesTrashFolders = new List<string> { "UNREADABLE_41" };
        private List<string> _notesIncludedDatabases = new List<string>();
        private List<string> _notesExcludedDatabases = new List<string>();
        private List<string> _notesIncludedForms = new List<string>();
        private List<string> _notesExcludedForms = new List<string>();
        private SystemAddressBookSyncType _systemAddressBookSyncType = SystemAddressBookSyncType.Both;
        private bool _systemAddressBookIncludeGroups = true;
        private string _pstFileName = "UNREADABLE_42";
        private string _pstArchiveFolderName = "UNREADABLE_19";
        private bool _pstIncludeArchives = true;
        private List<string> _pstExcludedFolders = new List<string> { "UNREADABLE_20", "UNREADABLE_43", "UNREADABLE_44", "UNREADABLE_45" };
        private PstArchiveNaming _pstArchiveNaming = PstArchiveNaming.OriginalLabelAndFolderStructure;
        private List<string> _pstSystemFolders = new List<string> { "UNREADABLE_46", "UNREADABLE_43", "UNREADABLE_44", "UNREADABLE_47", "UNREADABLE_48", "UNREADABLE_49", "UNREADABLE_50", "UNREADABLE_51", "UNREADABLE_52", "UNREADABLE_53" };
        /// <summary>
        /// The import and export property lists each come from their own call to
        /// GetDefaultExtendedMapiPropertyNames, so each side starts from the result of its own
        /// call.
        /// </summary>
        private List<ExtendedMapiPropertyName> _extendedMapiPropertiesImport = ExtendedMapiPropertyDefinitions.GetDefaultExtendedMapiPropertyNames();
        private int _mapiTimeoutImport = 120000;
        private int _mapiRetriesImport = 3;
        private string _mapiProfileImport = string.Empty;
        private string _mapiServerImport = string.Empty;
        private List<ExtendedMapiPropertyName> _extendedMapiPropertiesExport = ExtendedMapiPropertyDefinitions.GetDefaultExtendedMapiPropertyNames();
        private int _mapiTimeoutExport = 120000;
        private int _mapiRetriesExport = 3;
        private string _mapiProfileExport = string.Empty;
        private string _mapiServerExport = string.Empty;
        private bool _migrateRecurringMeetings = true;
        private List<string> _excludedCalendarNames = new List<string>();
        private string _calendarDefaultName = "UNREADABLE_54";
        private bool _migrateAttendees = true;
        private bool _migrateReminders = true;
        private bool _migrateCalendarAttachments = true;
        private bool _migrateContactGroups = true;
        private bool _migrateContactPhotos = true;
        private bool _migrateReadStatus = true;
        private bool _migrateFlags = true;
        private bool _migrateCategories = true;
        private bool _migrateLabels = true;
        private bool _migrateStarred = true;
        private string _labelPrefix = string.Empty;
        private bool _migrateEmptyFolders = true;
        private bool _migrateSubFolders = true;
        private string _sentItemsFolderName = string.Empty;
        private string _inboxFolderName = string.Empty;
        private bool _skipDuplicates = true;
        private bool _migrateMailAttachments = true;
        private bool _splitLargeMessages = true;
        /// <summary>
        /// 52428800 = 50 × 1048576, that is 50 MiB when counted in bytes.
        /// </summary>
        private int _maximumEmailSize = 52428800;
        private string _dateFormat = "UNREADABLE_55";
        /// <summary>
        /// UTC use and time-zone conversion both start on, with Gmt as the standard zone.
        /// </summary>
        private bool _useUtc = true;
        private StandardTimeZone _standardTimeZone = StandardTimeZone.Gmt;
        private string _timeFormat = "UNREADABLE_55";
        private bool _convertTimeZones = true;
        private List<string> _calendarFolderNames = new List<string> { "UNREADABLE_56", "UNREADABLE_57" };
        private List<string> _excludedLabels = new List<string>();
        private bool _migrateSharedCalendars = true;
        private string _sharedCalendarPrefix = "UNREADABLE_58";
        private string _contactFolderName = string.Empty;
        private List<NameValueStringPair> _contactFolderMappings = new List<NameValueStringPair>();
        private List<string> _excludedContactFolders = new List<string> { "UNREADABLE_20", "UNREADABLE_43", "UNREADABLE_44", "UNREADABLE_45" };
        private string _taskFolderName = string.Empty;
        private List<NameValueStringPair> _taskFolderMappings = new List<NameValueStringPair>();
        private List<string> _excludedTaskFolders = new List<string> { "UNREADABLE_46", "UNREADABLE_43", "UNREADABLE_59", "UNREADABLE_45" };
        private string _documentRootFolderName = "UNREADABLE_60";
        private string _documentSharedFolderName = "UNREADABLE_61";
        private string _documentMyDriveFolderName = "UNREADABLE_62";
        private bool _migrateDocumentRevisions = true;
        private bool _migrateDocumentComments = true;
        private List<string> _documentIncludedFileTypes = new List<string> { "UNREADABLE_63" };
        private List<string> _documentExcludedFileTypes = new List<string>();
        private List<string> _sharedDocumentIncludedFileTypes = new List<string> { "UNREADABLE_63" };
        private List<string> _sharedDocumentExcludedFileTypes = new List<string>();
        private List<string> _excludedDocumentFolders = new List<string>();
        private bool _migrateSharedDocuments = true;
        private bool _migrateDocumentFolders = true;
        private List<string> _siteIncludedFileTypes = new List<string> { "UNREADABLE_63" };
        private DocumentCollectionType _documentCollectionType = DocumentCollectionType.FolderName;
        private string _documentCollectionName = "UNREADABLE_64";
        private bool _convertDocuments = true;
        private DocumentMigrationType _documentMigrationType = DocumentMigrationType.None;
        private bool _migrateDocumentMetadata = true;
        private bool _preserveDocumentDates = true;
        private DocumentEmailSharingType _sharedDocumentEmailSharingType = DocumentEmailSharingType.Share;
        /// <summary>
        /// 20971520 = 20 × 1048576, that is 20 MiB when counted in bytes.
        /// </summary>
        private int _documentChunkSize = 20971520;
        private bool _notifyOwners = true;
        private bool _notifyUsers = true;
        private bool _migrateSites = true;
        private List<string> _excludedSites = new List<string>();
        private bool _migrateSitePermissions = true;
        private bool _migrateSitePages = true;
        private bool _migrateGroupConversations = true;
        private bool _migrateTeams = true;
        private string _teamsArchiveChannelName = "UNREADABLE_65";
        private int _teamsChannelPageSize = 100;
        private int _teamsMessagePageSize = 100;
        private int _teamsMemberPageSize = 100;
        private bool _migrateTeamsChannels = true;
        private bool _migrateTeamsMembers = true;
        private string _sharedDrivePrefix = string.Empty;
        private List<string> _excludedSharedDrives = new List<string>();
        private bool _migrateSharedDrives = true;
        private GoogleSharedDriveFilePermissionsModel _googleSharedDriveFilePermissionsModel = GoogleSharedDriveFilePermissionsModel.File;
        private List<string> _sharedDriveMembers = new List<string>();
        private bool _migrateSharedDrivePermissions = true;
        private bool _migrateSharedDriveFolders = true;
        /// <summary>
        /// Database use is on by default, with SQLite as the platform.
        /// </summary>
        private bool _useDatabase = true;
        private int _databaseBatchSize = 250;
        private DatabasePlatform _databasePlatform = DatabasePlatform.SQLite;
        /// <summary>
        /// The command timeout (30000) and the connection timeout (600) are on different scales;
        /// check which unit each reader expects before changing either one.
        /// </summary>
        private int _databaseCommandTimeout = 30000;
        private int _databaseConnectionTimeout = 600;
        private ContentStreamType _contentStreamType = ContentStreamType.Memory;
        /// <summary>
        /// Free-form name/value settings, empty by default.
        /// </summary>
        private List<NameValueStringPair> _customSettings = new List<NameValueStringPair>();
        /// <summary>
        /// Redis is the default distributed lock type.
        /// </summary>
        private DistributedLockType _distributedLockType = DistributedLockType.Redis;

        /// <summary>
        /// A public field rather than a property, but marked GlobalSetting like the properties;
        /// XmlSerializer and Json.NET both include public fields by default.
        /// </summary>
        [GlobalSetting]
        public bool SendApiStats = true;

        private string _apiStatsEndpoint = "UNREADABLE_66";
        private string _apiStatsLogName = "UNREADABLE_31";
        private bool _reportProgress = true;

        /// <summary>
        /// All field initializers above run before this body, so every default is already in place
        /// when the flags are set and the storage context is initialised.
        /// </summary>
        public Configuration()
        {
            // The public-folder list flags for both directions, and the Zimbra SOAP date flag, are
            // set here rather than by field initializers.
            ExchangeWsIncludePublicFoldersList = false;
            ExchangeWsIncludePublicFoldersListExport = false;
            ZimbraUseSoapDate = false;
            // Runs last, after the three flags are set.
            InitStorageContext();
        }

        // ========================================================================
        // Global Settings

        /// <summary>
        ///     Unique Id for entity stored in the configuration database
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        ///     Friendly name for this configuration (used to save in database)
        /// </summary>
        [GlobalSetting]
        public string ConfigurationName
        {
            get
            {
                return _configurationName;
            }
            set
            {
                _configurationName = value;
            }
        }

        /// <summary>
        ///     Current phase of the migration
        /// </summary>
        [GlobalSetting]
        public MigrationPhase MigrationPhase
        {
            get
            {
                return _migrationPhase;
            }
            set
            {
                _migrationPhase = value;
            }
        }

        /// <summary>
        /// Holds EpochTime from its field initializer until a start time is stored.
        /// </summary>
        public DateTime LastMigrationStartTime
        {
            get
            {
                return _lastMigrationStartTime;
            }
            set
            {
                _lastMigrationStartTime = value;
            }
        }

        /// <summary>
        ///     Session guid for this configuration, used for storing and retrieving information from a
        ///     custom data provider when required.
        /// </summary>
        public string _guid = StringRandomizer.GetRandomString(false, true, false, false, 8);

        /// <summary>
        ///     Total number of users processed
        /// </summary>
        public int UserProcessedCount
        {
            get
            {
                return _userProcessedCount;
            }
            set
            {
                _userProcessedCount = value;
            }
        }

        /// <summary>
        /// Get-only. XmlSerializer handles only public properties that have a setter, so it neither
        /// writes nor restores this value. It keeps the field default unless code inside the class
        /// changes _encryptSecureData.
        /// </summary>
        public bool EncryptSecureData
        {
            get
            {
                return _encryptSecureData;
            }
        }

        /// <summary>
        /// Only the three cloud storage import platforms have a bucket. For example, with
        /// MigrationPlatformImport set to AmazonStorage this returns AmazonStorageBucketNameImport;
        /// any other platform yields string.Empty.
        /// </summary>
        public string ImportBucket
        {
            get
            {
                if (MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
                {
                    return AzureStorageContainerNameImport;
                }

                if (MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
                {
                    return GoogleCloudStorageBucketNameImport;
                }

                if (MigrationPlatformImport == MigrationPlatformImport.AmazonStorage)
                {
                    return AmazonStorageBucketNameImport;
                }

                return string.Empty;
            }
        }

        public string ImportDomain
        {
            get
            {
                // The checks run in order and the first match wins: a platform the helper reports
                // as a Google import platform returns GMailDomain before the Exchange Web Services
                // test is tried.
                if (PlatformVersionHelper.IsGoogleImportPlatform(MigrationPlatformImport))
                {
                    return GMailDomain;
                }

                // All Exchange Web Services import platforms share the one ExchangeWsDomainName
                // setting.
                if (PlatformVersionHelper.IsExchangeWSImportPlatform(MigrationPlatformImport))
                {
                    return ExchangeWsDomainName;
                }

                if (MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
                {
                    return AzureStorageDomainNameImport;
                }

                if (MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
                {
                    return GoogleCloudStorageDomainNameImport;
                }

                if (MigrationPlatformImport == MigrationPlatformImport.AmazonStorage)
                {
                    return AmazonStorageDomainNameImport;
                }

                // A platform with no domain setting falls through to string.Empty, whereas
                // ExportDomain returns "Unknown" in the same situation.
                return string.Empty;
            }
        }

        public string ExportDomain
        {
            get
            {
                // Resolution happens in two stages. This switch handles the named Google, Notes
                // and GroupWise platforms, and its default branch tests for Exchange Web Services
                // export platforms.
                switch (MigrationPlatform)
                {
                    case MigrationPlatformExport.GoogleAppsMigration:
                        return GoogleExportDomain;

                    case MigrationPlatformExport.LotusNotes:
                        return NotesServerAddress;

                    case MigrationPlatformExport.GroupWise65:
                    case MigrationPlatformExport.GroupWise70:
                    case MigrationPlatformExport.GroupWise80:
                    case MigrationPlatformExport.GroupWise2014:
                    case MigrationPlatformExport.GroupWiseSystemAddressBook:
                        return GroupWiseServerAddress;

                    default:
                        // Any platform not listed above reaches this helper test before the second
                        // switch, so an Exchange export platform returns
                        // ExchangeWsDomainNameExport here.
                        if (PlatformVersionHelper.IsExchangeWSExportPlatform(MigrationPlatform))
                        {
                            return ExchangeWsDomainNameExport;
                        }

                        // break only leaves the first switch; control then continues into the
                        // second switch.
                        break;
                }

                switch (MigrationPlatform)
                {
                    case MigrationPlatformExport.Scalix:
                        return ScalixServerNames;

                    case MigrationPlatformExport.Imap:
                        return ImapServerAddress;

                    case MigrationPlatformExport.OracleCommunications:
                        return OracleCommunicationsServerAddress;

                    case MigrationPlatformExport.Zimbra:
                        // Zimbra prefers the configured domain and falls back to the server
                        // address only when ZimbraDomain is null or empty.
                        if (!string.IsNullOrEmpty(ZimbraDomain))
                        {
                            return ZimbraDomain;
                        }
                        return ZimbraServerAddress;

                    case MigrationPlatformExport.Pst:
                    case MigrationPlatformExport.FileSystem:
                    case MigrationPlatformExport.Box:
                    case MigrationPlatformExport.Dropbox:
                    case MigrationPlatformExport.MailArchive:
                        // These platforms have no domain, so the enum member's description text is
                        // returned as a label instead.
                        return EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), MigrationPlatform);

                    case MigrationPlatformExport.SharePoint2013:
                    case MigrationPlatformExport.SharePoint2016:
                        return SharePointOnPremiseDomainNameExport;
 
                    case MigrationPlatformExport.AzureStorage:
                        return AzureStorageDomainNameExport;

                    // Three Google storage export variants share one domain field, and the two
                    // Amazon variants below do the same.
                    case MigrationPlatformExport.GoogleCloudStorage:
                    case MigrationPlatformExport.GoogleTakeout:
                    case MigrationPlatformExport.BackupGoogleCloudStorage:
                        return GoogleCloudStorageDomainNameExport;

                    case MigrationPlatformExport.AmazonStorage:
                    case MigrationPlatformExport.BackupAmazonStorage:
                        return AmazonStorageDomainNameExport;

                    // Vault uses the same GoogleExportDomain as GoogleAppsMigration.
                    case MigrationPlatformExport.GoogleVault:
                        return GoogleExportDomain;
                }

                // Reached for any platform that neither switch nor the Exchange helper matched.
                return "Unknown";
            }
        }

        /// <summary>
        ///     Locates the currently processing user by name
        /// </summary>
        public UserConfiguration LocateProcessingUser(string user)
        {
            // Walks ResolveUserConfigurations(UserConfigurations, true) in order on every call and
            // returns the first match, with no caching.
            foreach (UserConfiguration userConfiguration in ResolveUserConfigurations(UserConfigurations, true))
            {
                // string.Equals here is ordinal and case-sensitive, unlike LocateUserFromUserId.
                // Entries with ProcessUser false are skipped. user must not be null, because
                // Equals is called on it.
                if (user.Equals(userConfiguration.ImportName) &&
                     userConfiguration.ProcessUser)
                {
                    // This changes ObjectType on the returned entry itself: a PublicFolder entry
                    // comes back typed as Group, and anything holding the same object sees the new
                    // type.
                    if (userConfiguration.ObjectType.Equals(UserType.PublicFolder))
                    {
                        userConfiguration.ObjectType = UserType.Group;
                    }

                    return userConfiguration;
                }
            }

            // Returns null when no processing entry has that exact name, including when the name
            // matches only entries whose ProcessUser is false.
            return null;
        }

        /// <summary>
        ///     Locates the processing user configuration by user id.
        /// </summary>
        public UserConfiguration LocateUserFromUserId(string userId)
        {
            // A null id returns null before the cache is touched, so ToLowerInvariant is not
            // called on null.
            if (userId == null)
            {
                return null;
            }

            // The cache is built on first use only. Entries added to UserConfigurations later are
            // missing from it unless userIdToConfigurationDictionary is set back to null.
            if (this.userIdToConfigurationDictionary == null)
            {
                // Capacity is preset to the list count, which is an upper bound because empty
                // names and case-duplicates are skipped.
                this.userIdToConfigurationDictionary =
                    new Dictionary<string, UserConfiguration>(UserConfigurations.Count);

                // Sorting by ImportName makes duplicates resolve the same way every time. For
                // example, "Ann" and "ANN" both become the key "ann", and whichever the default
                // string comparer puts first is kept. OrderBy is stable, so equal names keep their
                // list order.
                IOrderedEnumerable<UserConfiguration> configurationList = UserConfigurations.OrderBy(u => u.ImportName);
                foreach (UserConfiguration userConfiguration in configurationList)
                {
                    // Skips null or empty names, and keeps the first entry for each lower-cased
                    // key instead of overwriting it.
                    if (String.IsNullOrEmpty(userConfiguration.ImportName) == false &&
                         (this.userIdToConfigurationDictionary.ContainsKey(userConfiguration.ImportName.ToLowerInvariant()) == false))
                    {
                        this.userIdToConfigurationDictionary[userConfiguration.ImportName.ToLowerInvariant()] =
                            userConfiguration;
                    }
                }
            }

            // The id is lower-cased the same way as the keys, so matching ignores case.
            // ProcessUser is not checked here, unlike LocateProcessingUser.
            if (this.userIdToConfigurationDictionary.ContainsKey(userId.ToLowerInvariant()))
            {
                return this.userIdToConfigurationDictionary[userId.ToLowerInvariant()];
            }

            return null;
        }
    }
}
