/*
 * Holds the settings of one migration job as a partial class. It starts with shared constants:
 * folder names on the IMAP, Gmail-label and mailbox sides, OAuth endpoint templates for Dropbox
 * and Box, and size limits. Private backing fields follow, and their initializers give the
 * defaults for IMAP, Exchange Web Services on both source and destination, Google Vault, Drive and
 * Gmail, GroupWise, Notes, Box, Dropbox, SharePoint, file-system export, PowerShell hooks and
 * reporting. Many string defaults come from calling bx.ano with a fixed number, and fields with no
 * initializer start at null, false, zero or the enum's zero member. The constructor assigns three
 * flags before calling InitStorageContext, and ImportDomain returns one of three domain settings
 * depending on the import platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using mireza.Common;
using mireza.Common.Interfaces;
using Independentsoft.Exchange;
using Newtonsoft.Json;
using NLog;
using RestSharp;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        #region Constants

        /// <summary>
        /// A fixed GUID string kept as a public const. Like every const in this region, its value
        /// is copied into each assembly that reads it at compile time, so changing any of these
        /// constants needs those assemblies rebuilt as well.
        /// </summary>
        public const string DESKTOP_GUID = @"AED6FA3E-6AE3-4400-9FEC-7CC1C4B6FD7A";
        /// <summary>
        /// Folder names on the IMAP side. INBOX is the one mailbox name that IMAP treats without
        /// regard to case, while the other four are plain folder names with no special standing in
        /// the protocol itself.
        /// </summary>
        public const string STR_IMAP_FOLDER_INBOX = "INBOX";
        public const string STR_IMAP_FOLDER_DRAFTS = "Drafts";
        public const string STR_IMAP_FOLDER_SENT = "Sent Items";
        public const string STR_IMAP_FOLDER_TRASH = "Trash";
        public const string STR_IMAP_FOLDER_JUNK = "Junk";

        /// <summary>
        /// Gmail system label identifiers for the same five roles. Drafts and sent are singular
        /// here ("DRAFT", "SENT") and junk is "SPAM", so a name from the IMAP set above cannot be
        /// used as a label without translation; INBOX is the only value shared by both sets.
        /// </summary>
        public const string STR_GOOGLE_VAULT_FOLDER_INBOX = "INBOX";
        public const string STR_GOOGLE_VAULT_FOLDER_DRAFTS = "DRAFT";
        public const string STR_GOOGLE_VAULT_FOLDER_SENT = "SENT";
        public const string STR_GOOGLE_VAULT_FOLDER_TRASH = "TRASH";
        public const string STR_GOOGLE_VAULT_FOLDER_JUNK = "SPAM";

        /// <summary>
        /// Display names of the default mailbox folders on the Exchange side. Drafts and Sent Items
        /// match the IMAP constants above exactly, Inbox differs from the IMAP INBOX only in case,
        /// and Deleted Items and Junk E-Mail differ from Trash and Junk altogether.
        /// </summary>
        public const string STR_SPECIAL_FOLDER_INBOX = @"Inbox";
        public const string STR_SPECIAL_FOLDER_NOTES = @"Notes";
        public const string STR_SPECIAL_FOLDER_DRAFTS = @"Drafts";
        public const string STR_SPECIAL_FOLDER_OUTBOX = @"Outbox";
        public const string STR_SPECIAL_FOLDER_DELETED_ITEMS = @"Deleted Items";
        public const string STR_SPECIAL_FOLDER_SENT_ITEMS = @"Sent Items";
        public const string STR_SPECIAL_FOLDER_JUNK = @"Junk E-Mail";
        public const string STR_SPECIAL_FOLDER_RSS = @"RSS Feeds";
        public const string STR_SPECIAL_FOLDER_CONTACTS = @"Contacts";
        public const string STR_SPECIAL_FOLDER_TASKS = @"Tasks";
        public const string STR_SPECIAL_FOLDER_CALENDAR = @"Calendar";

        public const string STR_CHILKAT = "CHILKAT_UNLOCK_CODE_PLACEHOLDER";

        /// <summary>
        /// 10,485,760 bytes is 10 × 1024 × 1024, that is 10 MiB. It is twice the 5 MiB default of
        /// _GoogleRawEmailSizeLimit.
        /// </summary>
        public const int FILE_MEMORY_SIZE_LIMIT = 10485760;

        public const int MAX_LOG_FILES = 9;

        /// <summary>
        /// Composite format string: string.Format puts a Drive file or folder id in place of {0} to
        /// build a link that opens that item.
        /// </summary>
        public const string GOOGLE_DRIVE_OPEN_FILE_FOLDER_URI = "https://drive.google.com/open?id={0}";

        /// <summary>
        /// Redirect address for OAuth sign-in from the desktop app. Where a redirect address is
        /// used, OAuth 2.0 requires the token request to send the same value that the authorization
        /// request sent, or the code exchange is rejected.
        /// </summary>
        public const string OAUTH_REDIRECT_URI_DESKTOP = "https://app.example/callback";

        /// <summary>
        /// Dropbox authorization-code URL using PKCE. {0} takes the client id and {1} the code
        /// challenge. With code_challenge_method=S256, the challenge must be the base64url-encoded
        /// SHA-256 hash of a random verifier, and that verifier is later sent unhashed with the
        /// code to DROPBOX_TOKEN. The template has no redirect_uri.
        /// </summary>
        public const string DROPBOX_AUTH_URL = "https://www.dropbox.com/oauth2/authorize?response_type=code&client_id={0}&code_challenge_method=S256&code_challenge={1}";

        /// <summary>
        /// Token endpoint where the authorization code obtained through DROPBOX_AUTH_URL is
        /// exchanged for tokens.
        /// </summary>
        public const string DROPBOX_TOKEN = "https://api.dropboxapi.com/oauth2/token";

        public const string DROPBOX_CLIENT_ID = "DROPBOX_CLIENT_ID_PLACEHOLDER";

        /// <summary>
        /// Box authorization URL whose placeholders are in a different order from the Dropbox
        /// template: {0} is the redirect address, {1} the client id and {2} the box_login value, so
        /// string.Format arguments must follow that order. The redirect address sits inside a query
        /// string and needs URL encoding.
        /// </summary>
        public const string BOX_AUTH_URL = "https://app.box.com/api/oauth2/authorize?response_type=code&redirect_uri={0}&client_id={1}&box_login={2}";

        /// <summary>
        /// Box token endpoint where the code obtained through BOX_AUTH_URL is exchanged.
        /// </summary>
        public const string BOX_TOKEN_URL = "https://app.box.com/api/oauth2/token";

        /// <summary>
        /// Default number of parallel Google Vault export downloads, used to seed
        /// _GoogleVaultConcurrentDownloadLimit. _GoogleVaultExportConcurrentDownloadThreadCount and
        /// _GoogleVaultConcurrentExportLimit are separate literals of 10 and do not follow this
        /// constant if it changes.
        /// </summary>
        public const int DefaultGoogleVaultExportConcurrentDownloadLimit = 10;

        #endregion Constants

        #region Fields

        /// <summary>
        /// One NLog logger shared by all Configuration instances and created once, when the type is
        /// initialized. Its name comes from bx.ano with a fixed argument.
        /// </summary>
        private static readonly Logger _logger
                    = LogManager.GetLogger(bx.ano(1996980757));

        private System.Version _InstalledVersion = new System.Version(0,0,0,0);

        /// <summary>
        /// Backing store for the private Id property; it is null until something assigns it.
        /// </summary>
        private string _Id;

        /// <summary>
        /// Maps this program's DebugLevel values to NLog LogLevel values, one pair per listed level
        /// from off to trace; for example, DebugLevel.warning becomes LogLevel.Warn. Reading it
        /// with the indexer for a level not in the table throws KeyNotFoundException, whereas
        /// TryGetValue returns false.
        /// </summary>
        private static Dictionary<DebugLevel, LogLevel> _log2Nlog = new Dictionary<DebugLevel, LogLevel>()
        {
            { DebugLevel.off, LogLevel.Off },
            { DebugLevel.error, LogLevel.Error },
            { DebugLevel.warning, LogLevel.Warn },
            { DebugLevel.info, LogLevel.Info },
            { DebugLevel.debug, LogLevel.Debug },
                { DebugLevel.trace, LogLevel.Trace }
        };

        /// <summary>
        /// The platform the data is imported into, which is what ImportDomain branches on. With no
        /// initializer it starts at the enum's zero member.
        /// </summary>
        private MigrationPlatformImport _MigrationPlatformImport;

        private bool _IsConfigurationChange;

        /// <summary>
        /// Default of 17,500,000 for the Microsoft Graph delta setting. Delta use itself stays off
        /// by default, because _IsMicrosoftGraphAPIDeltaEnabled starts false.
        /// </summary>
        private int _MicrosoftGraphAPIDeltaLimit = 17500000;

        private bool _IsMicrosoftGraphAPIDeltaEnabled;

        private bool _MicrosoftGraphAPIESIReturnPolling = true;

        /// <summary>
        /// 3,600,000 ms is 60 × 60 × 1000, one hour. Polling is on by default through the flag
        /// above.
        /// </summary>
        private int _MicrosoftGraphAPIESIWaitMilliseconds = 3600000;

        private bool _MicrosoftGraphAPIUseBatching = true;

        /// <summary>
        /// The encryption path list starts as an empty list and the password key as string.Empty,
        /// not null, so both can be enumerated or measured without a null check.
        /// </summary>
        private List<String> _O365EncryptionPaths = new List<string>();

        private String _O365PasswordEncryptionKey = String.Empty;

        /// <summary>
        /// A public field rather than a property, so any caller can overwrite it directly; its
        /// default comes from bx.ano.
        /// </summary>
        public string guid = bx.ano(1996982709);

        /// <summary>
        /// Default of three mail migration threads, compared with 50 in the next field. The two
        /// limits are separate, and neither is computed from the other.
        /// </summary>
        private int _MaximumMailMigrationThreadCount = 3;

        private int _MaximumMailMigrationThreadCountBeforeStart = 50;

        private string _BoxToken = string.Empty;

        private string _CalendarTimeZone = string.Empty;

        private string _CalendarTimeZoneName = string.Empty;

        private string _CertificateSearchSubject = string.Empty;

        private string _CertificateStoreName = string.Empty;

        /// <summary>
        /// Defaults to true. The public EncryptSecureData property only reads it, so outside code
        /// cannot switch it off through that property.
        /// </summary>
        private bool _EncryptSecureData = true;

        /// <summary>
        /// Public counters that start at zero and are changed directly rather than through
        /// properties.
        /// </summary>
        public int userCreatedCount;

        public int userProcessedCount;

        /// <summary>
        /// These three dictionaries have no initializer and stay null until assigned, so code must
        /// create them before adding or reading entries. _SourceUserConfigurationList, by contrast,
        /// already starts as an empty list.
        /// </summary>
        private Dictionary<string, UserConfiguration> _SourceUserConfigurationDictionary;

        private Dictionary<string, UserConfiguration> _DestinationUserConfigurationDictionary;

        private Dictionary<string, UserConfiguration> _MappedUserConfigurationDictionary;

        private DateTime _EmptyDateTime = DateTimeUtility.EpochTime;

        private string _HostedKeyEndPoint = string.Empty;

        private List<UserConfiguration> _SourceUserConfigurationList
                    = new List<UserConfiguration>();

        /// <summary>
        /// No initializer, so it is null until assigned, unlike the source list above, which starts
        /// empty.
        /// </summary>
        private List<UserConfiguration> _DestinationUserConfigurationList;

        private List<int> _ErrorConnectionsRetrying = new List<int>();

        private string _GmailToken = bx.ano(1996982726);

        private string _GMailTokenPath = bx.ano(1996982543);

        private string _GoogleDriveFolderID = string.Empty;

        private string _GoogleDriveOwner = String.Empty;

        private string _GoogleDriveParentFolderID = string.Empty;

        private string _GoogleDriveParentFolderIDList = String.Empty;

        private string _GMailAccessToken = string.Empty;

        /// <summary>
        /// 5,242,880 bytes is 5 × 1024 × 1024, 5 MiB, half of FILE_MEMORY_SIZE_LIMIT.
        /// </summary>
        private int _GoogleRawEmailSizeLimit = 5242880;

        /// <summary>
        /// Takes its starting value of 10 from DefaultGoogleVaultExportConcurrentDownloadLimit, so
        /// changing that constant changes this default.
        /// </summary>
        private int _GoogleVaultConcurrentDownloadLimit = DefaultGoogleVaultExportConcurrentDownloadLimit;

        /// <summary>
        /// Measured in seconds, not milliseconds like most timeouts in this class: 20 here means
        /// 20,000 ms.
        /// </summary>
        private int _GoogleVaultConcurrentOperationPollDelayInSeconds = 20;

        private bool _UseGoogleServiceAccount;

        private bool _IncludeArchive = true;

        private bool _UseGoogleDriveSharedWithMe;

        private string _IncludeUpdateDomain = string.Empty;

        private string _IncludeUserSuffix = string.Empty;

        private string _IncludeUserPrefix = string.Empty;

        private string _IndividualCalendarID = string.Empty;

        private string _InstalledSetupGuid = string.Empty;

        /// <summary>
        /// Proxy credentials, server, domain and bypass list all default to empty strings.
        /// _UseProxy, declared further down, starts false.
        /// </summary>
        private string _ProxyPassword = string.Empty;

        private string _ProxyServer = string.Empty;

        private string _ProxyUsername = string.Empty;

        private string _ProxyDomain = string.Empty;

        private string _ProxyBypassList = string.Empty;

        /// <summary>
        /// The log folder name and log file name both default to bx.ano results, each with its own
        /// fixed argument.
        /// </summary>
        private string _LogFolderName = bx.ano(1996982614);

        private string _LogFileName = bx.ano(1996982449);

        /// <summary>
        /// IMAP defaults to the Secure connection protocol with NTLM authentication, and OAuth
        /// starts off.
        /// </summary>
        private ConnectionProtocol _ImapConnectionProtocol = ConnectionProtocol.Secure;

        private AuthenticationMethod _ImapAuthenticationMethod = AuthenticationMethod.Ntlm;

        private bool _ImapUseOAuth;

        private bool _IsDirectListing = true;

        private string _ImapLabel = string.Empty;

        private int _ImapPort = 80;

        private string _IMAPEncryptionPassword = string.Empty;

        private string _ImapServerName = string.Empty;

        private string _ImapServerPassword = string.Empty;

        /// <summary>
        /// Has no initializer, so it starts at ConnectionProtocol's zero member rather than at
        /// Secure, which the other protocol fields use explicitly.
        /// </summary>
        private ConnectionProtocol _ImapDelegateConnectionProtocol;

        private string _ImapServerNameDelegate = String.Empty;

        private string _ImapUsername = string.Empty;

        private string _ImapUsernamePassword = string.Empty;

        private int _IMAPXYXServerPort = 1677;

        private int _IMAPXYXClientPort = 9710;

        private string _IMAPXYZServerName = string.Empty;

        private string _IMAPXYZUserName = string.Empty;

        private string _IMAPXYZUserPassword = string.Empty;

        private string _IMAPXYZClientName = string.Empty;

        private string _IMAPXYZClientPassword = string.Empty;

        private string _IMAPEncryptionSecret = string.Empty;

        private bool _IMAPEncryption;

        private string _IMAPEncryptionSalt = string.Empty;

        private string _IMAPEncryptionPublicKey = string.Empty;

        private string _IMAPEncryptionPrivateKey = string.Empty;

        private string _IMAPEncryptionKeyPassphrase = string.Empty;

        /// <summary>
        /// The archive password path and its local folder path default to bx.ano results. The local
        /// folder path's argument is also used for _SourceExchangeAutoPublicDomain, so the two
        /// start with the same string.
        /// </summary>
        private string _IMAPEncryptionArchivePasswordPath = bx.ano(1996982432);

        private string _IMAPEncryptionArchivePasswordLocalFolderPath = bx.ano(1996982480);

        private string _IMAPEncryptionArchivePassword = string.Empty;

        /// <summary>
        /// Three folder names excluded by default. The list belongs to this instance and can be
        /// edited for each job.
        /// </summary>
        private List<String> _imapExcludedFolders = new List<string>
            {
                bx.ano(1996982465),bx.ano(1996982510),bx.ano(1996982499)
            };

        private string _IMAPEncryptionRecipientKey = bx.ano(1996982278);

        private string _ProxyGCSOAuthRefreshToken = string.Empty;

        private string _ProxyGCSRefreshToken = string.Empty;

        private string _ProxyGMailAccessToken = string.Empty;

        private string _ProxyGMailRefreshToken = string.Empty;

        private string _ProxyGoogleDomain = string.Empty;

        private O365Plan _O365Plan;

        /// <summary>
        /// Destination Exchange Web Services settings start here. The source side further down has
        /// a parallel set whose defaults match in most cases but not all; the maximum SOAP request
        /// size is one that differs.
        /// </summary>
        private ExchangeVersion _ExchangeWsVersion
                                        = ExchangeVersion.MicrosoftExchange2019;

        /// <summary>
        /// Uses the same bx.ano argument as _SourceExchangeMachineName, so both machine names start
        /// equal.
        /// </summary>
        private string _ExchangeMachineName = bx.ano(1996982320);

        private string _ExchangeWsImpersonatedUserName
                                        = string.Empty;

        private string _ExchangeWsPassword = string.Empty;

        private string _ExchangeWsPublicFolderList = string.Empty;

        private string _ExchangeWsServerUrl = string.Empty;

        private string _ExchangeWsUserName = string.Empty;

        /// <summary>
        /// The domain and the user name are built from the same bx.ano argument and therefore start
        /// with the same value.
        /// </summary>
        private string _ExchangeWSAutoPublicDomain = bx.ano(1996982379);

        private string _ExchangeWSAutoPublicUserName = bx.ano(1996982379);

        private string _ExchangeWsUserEmail = String.Empty;

        private int _ExchangeWSRateLimit = 999;

        /// <summary>
        /// 1,800,000 ms is 30 × 60 × 1000, thirty minutes; the source-side open timespan has the
        /// same default.
        /// </summary>
        private int _ExchangeWSMailboxOpenTimespanMilliseconds = 1800000;

        private int _ExchangeItemSoapRequestLimit = 10;

        private string _ExchangeWSAccessToken = String.Empty;

        private string _ExchangeWSRefreshToken = String.Empty;

        private int _ExchangeWSMaximumConsecutiveFailures = 10;

        /// <summary>
        /// 120,000 bytes, about 117 KiB (120,000 / 1024 ≈ 117.2). The source-side
        /// _SourceExchangeMaximumSoapRequestSizeInBytes starts at 1,200,000, ten times this, and
        /// the two are set independently.
        /// </summary>
        private long _ExchangeWSMaximumSoapRequestSizeInBytes = 120000L;

        /// <summary>
        /// 1,200,000 ms is twenty minutes.
        /// </summary>
        private int _ExchangeWSCrossTenantMaximumMailboxBackOffInMilliseconds = 1200000;

        /// <summary>
        /// Credential method and authentication method have no initializer and start at their
        /// enums' zero members.
        /// </summary>
        private ExchangeCredentialMethod _ExchangeWSCredentialMethod;

        private ExchangeWSAuthenticationMethod _ExchangeWSAuthenticationMethod;

        private bool _ExchangeWSUseImpersonation;

        private string _ExchangeWSImpersonationSid = string.Empty;

        private bool _ExchangeWSUseAutodiscover;

        private string _ExchangeWSImpersonationSmtpAddr = string.Empty;

        private bool _ExchangeWSUseCustomPort;

        /// <summary>
        /// 16,106,127,360 is 15 × 1,073,741,824. The long type and the L suffix are needed because
        /// the number is larger than int.MaxValue, 2,147,483,647.
        /// </summary>
        private long _ExchangeWSMaximumMailboxSize = 16106127360L;
        // Default 15 GiB.

        private int _ExchangeWSMaxRateLimitRetries = 10;

        /// <summary>
        /// 1,800,000 ms is thirty minutes of total retry delay. It is a separate cap from the retry
        /// count of 10 in the field just above.
        /// </summary>
        private int _ExchangeWSMaxTotalRetryDelayInMilliseconds = 1800000;

        private bool _ExchangeWSAutoDeleteEmptyArchive = true;

        /// <summary>
        /// 180,000 ms is three minutes.
        /// </summary>
        private int _ExchangeWSWatchLogReadDelayInMilliseconds = 180000;

        private bool _ExchangeWSWatchLogFiles = true;

        private bool _ExchangeWSWatchLogIncludeSubfolders;

        private string _FileSystemDirectoryDeltaExists = string.Empty;

        private string _FileSystemExportEmailFilenameTemplate = String.Empty;

        /// <summary>
        /// Starts at SharePointTeamSiteSubPath's zero member.
        /// </summary>
        private SharePointTeamSiteSubPath _SharePointTeamSiteSubPath;

        private bool _IsODSPMode = true;

        private bool _FileSystemODSPIncludeADGroups = true;

        private string _FileSystemODSPADGroupExclusionFilterList = string.Empty;

        private bool _FileSystemODSPIncludePermissions = true;

        /// <summary>
        /// Source-side Exchange settings begin here and mirror the destination fields above, each
        /// with its own storage.
        /// </summary>
        private O365Plan _SourceO365Plan;

        private ExchangeVersion _SourceExchangeVersion = ExchangeVersion.MicrosoftExchange2019;

        private string _SourceExchangeMachineName = bx.ano(1996982320);

        private string _SourceExchangeImpersonatedUserName = string.Empty;

        private string _SourceExchangePassword = string.Empty;

        private string _SourceExchangePublicFolderList = string.Empty;

        private string _SourceExchangeServerUrl = string.Empty;

        private string _SourceExchangeUserName = string.Empty;

        private string _SourceExchangeServerName = string.Empty;

        private string _SourceExchangeUserEmail = string.Empty;

        private int _SourceExchangeRateLimit = 999;

        private int _SourceExchangeMailboxOpenTimespanMilliseconds = 1800000;

        private int _SourceExchangeItemSoapRequestLimit = 10;

        private string _SourceEWSAccessToken = String.Empty;

        private string _SourceEWSRefreshToken = String.Empty;

        private string _SourceExchangeDomainName = string.Empty;

        private int _SourceExchangeMaximumConsecutiveFailures = 10;

        /// <summary>
        /// 1,200,000 bytes, about 1.14 MiB. It is unrelated to
        /// _SourceExchangeWsMaximumRequestSoapSizeInBytes further down, a separate int that
        /// defaults to 120,000.
        /// </summary>
        private long _SourceExchangeMaximumSoapRequestSizeInBytes = 1200000L;

        private int _SourceExchangeCrossTenantMaximumMailboxBackOffInMilliseconds = 1200000;

        private ExchangeCredentialMethod _SourceExchangeCredentialMethod;

        private ExchangeWSAuthenticationMethod _SourceExchangeAuthenticationMethod;

        private bool _SourceExchangeUseImpersonation;

        private string _SourceExchangeImpersonationSid = string.Empty;

        private bool _SourceExchangeUseAutodiscover;

        private string _SourceExchangeImpersonationSmtpAddr = string.Empty;

        private bool _SourceExchangeUseCustomPort;

        /// <summary>
        /// Export-side mailbox size cap with the same 15 × 1,073,741,824-byte default. Changing it
        /// does not change _ExchangeWSMaximumMailboxSize, and changing that field does not change
        /// this one.
        /// </summary>
        private long _ExchangeWSExportMaximumMailboxSize = 16106127360L;
        // Default 15 GiB.

        private int _ExchangeWSExportMaxRateLimitRetries = 10;

        /// <summary>
        /// Thirty minutes, matching the destination-side total retry delay.
        /// </summary>
        private int _ExchangeWSExportMaxTotalRetryDelayInMilliseconds = 1800000;

        private bool _ExchangeWSExportIncludeArchive;

        private bool _ProgressEmailNotificationEnabled = true;

        private bool _ProgressEmailNotificationIncludeErrors = true;

        /// <summary>
        /// 180 minutes is three hours between progress notification emails.
        /// </summary>
        private int _ProgressEmailNotificationIntervalInMinutes = 180;

        private string _ProgressEmailNotificationToEmailAddress = string.Empty;

        private string _ProgressEmailNotificationFromEmailAddress = string.Empty;

        private int _O365ConcurrencyLimit = 500;

        private bool _IsUserRedefinitionsFromCSV = true;

        private RecoverableItemsMigration _RecoverableItemsMigration;

        private string _HostedKeyOfflineFile = bx.ano(1996983195);

        private bool _IncludeRecoverableItems;

        private DocumentEmailSharingType _DocumentEmailSharingType
                    = DocumentEmailSharingType.Share;

        private bool _ImapUseIdle;

        private bool _ImapUseCompression;

        private string _IMAPXYZClientIP = string.Empty;

        /// <summary>
        /// 143 is the standard IMAP port for plain connections and connections upgraded with
        /// STARTTLS; _ImapUseStartTls is off by default.
        /// </summary>
        private int _ImapDefaultPort = 143;

        private string _IMAPXYZTraceFileName = string.Empty;

        private string _ImapNetworkIP = string.Empty;

        private bool _ImapUseStartTls;

        private ImapAuthentication _SourceImapAuthenticationMethod = ImapAuthentication.UserCredentials;

        private string _SourceImapPassword = string.Empty;

        private string _SourceImapServerName = String.Empty;

        private int _ProgressInactiveTimeoutMinutes = 30;

        private int _ExhaustionWarningIntervalMinutes = 30;

        private string _DumpStoredMessagesEmailAddress = string.Empty;

        private ConnectionProtocol _SourceImapConnectionProtocol = ConnectionProtocol.Secure;

        private ConnectionProtocol _ProxyIMAPConnectionProtocol = ConnectionProtocol.Secure;

        private int _DumpStoredMessagesImapPortNumber = 7071;

        /// <summary>
        /// 443 is the well-known HTTPS port. The IMAP default port field above uses 143 instead.
        /// </summary>
        private int _SourceImapPort = 443;

        private string _SourceImapUsername = string.Empty;

        private string _SourceImapCompanyGroupID = string.Empty;

        private string _SourceImapOwnerEmail = string.Empty;

        private string _SourceImapNodeName = string.Empty;

        private string _SourceImapLabel = string.Empty;

        private int _SourceImapProxyLoginTimeout = 1800000;

        private string _DropboxEncryptionPassphrase = string.Empty;

        private int _DropboxMaximumRequestThreadCount = 10;

        private string _DropboxPassword = string.Empty;

        private string _DropboxToken = string.Empty;

        private int _ExchangeWSMailboxPollTimeoutMilliseconds = 1000;

        private int _ExchangeWSMailboxPollCount = 20;

        private string _DropboxUser = string.Empty;

        private string _O365MigrationUniqueGuid = string.Empty;

        private string _GroupWiseRecipientEnvelope = string.Empty;

        private string _ExchangeWSPublicFolderListFilePath = string.Empty;

        private string _DropboxArchiveFolder = string.Empty;

        private int _DropboxMaximumMailboxCount = 1000;

        private bool _DropboxIncludeSharedFolders;

        /// <summary>
        /// 7,200,000 ms is two hours.
        /// </summary>
        private int _GroupWiseSoapRequestTimeoutMilliseconds = 7200000;

        private int _O365MaximumRequestThreadCount = 500;

        private int _O365MaximumMailboxCount = 1000;

        private string _O365UserLicensePlanName = string.Empty;

        private string _O365UserName = string.Empty;

        private int _Office365TimeoutMilliseconds = 10;

        private int _Office365WaitMillisecondsBetweenRequests = 1800000;

        /// <summary>
        /// The Box archive folder path and _BoxImportFolderPath start from the same bx.ano
        /// argument, so they begin with the same string.
        /// </summary>
        private string _BoxArchiveFolderPath = bx.ano(1996983171);

        private string _BoxProxyDomain = string.Empty;

        private string _ProxyGmailScopes = string.Empty;

        private string _BoxArchiveFolderUsers = string.Empty;

        private string _BoxArchiveFolderClient = string.Empty;

        private int _BoxMaximumRequestThreadCount = 10;

        /// <summary>
        /// Thirty minutes.
        /// </summary>
        private int _BoxRequestTimeoutMilliseconds = 1800000;

        private string _BoxImportFolderPath = bx.ano(1996983171);

        private string _BoxImportFolderUsers = string.Empty;

        private string _BoxImportFolderClient = string.Empty;

        private bool _BoxIncludeSharedFolders;

        private bool _IncludeProxyBucketDeletion = true;

        private long _ImapMaximumUploadFileSize = -1L;

        private bool _ImapIncludeProxyDownload = true;

        private bool _ImapIncludeProxyUpload = true;

        private bool _ImapIncludeProxyFetch = true;

        private string _ImapOwnerEmail = string.Empty;

        private string _ImapTempFilePath = string.Empty;

        private string _ImapUserArchiveBucket = string.Empty;

        private string _ImapCompanyArchiveBucket = string.Empty;

        private string _ImapServiceArchiveBucket = string.Empty;

        private string _ImapAccessKey = string.Empty;

        private string _ImapAccessSecret = string.Empty;

        private int _ImapUserBucketSyncTimeout = 10;

        private int _ImapMaximumRetry = 1800000;

        private string _ImapGroupID = string.Empty;

        /// <summary>
        /// Up to 500 permissions per request by default, the same number as _O365ConcurrencyLimit.
        /// </summary>
        private int _SharePointTeamSitePermissionsPerRequestLimit = 500;

        private DocumentEmailSharingType _SharePointTeamSiteDocumentEmailSharingType
                    = DocumentEmailSharingType.Share;

        private bool _SharePointTeamSiteIncludePermissions = true;

        private List<String> _DocumentSharingScopeFilter = new List<string>();

        private string _SharePointTeamSiteUrl = string.Empty;

        private string _SharePointTeamSiteUserListFilterList
                    = string.Empty;

        private string _SharePointTeamSiteWebTemplateListFilterList
                    = string.Empty;

        private string _SharePointTeamSiteUserName = string.Empty;

        private string _SharePointTeamSitePassword = string.Empty;

        private string _SharePointTeamSiteDomain = string.Empty;

        /// <summary>
        /// Vault exports cover all partitions and all data by default.
        /// </summary>
        private GoogleVaultExportPartitionSizes _GoogleVaultExportPartitionSize
                    = GoogleVaultExportPartitionSizes.All;

        private GoogleVaultExportDataScopeTypes _GoogleVaultExportDataScoepType
                    = GoogleVaultExportDataScopeTypes.AllData;

        private int _GoogleVaultExportConcurrentDownloadThreadCount = 10;

        private string _GoogleVaultArchivePasswordPath = string.Empty;

        private int _GoogleVaultConcurrentExportLimit = 10;

        /// <summary>
        /// Shares its bx.ano argument with _GoogleExportUserFilter, so both start with the same
        /// string.
        /// </summary>
        private string _GoogleVaultDownloadFolder
                    = bx.ano(1996983200);

        private bool _GoogleVaultUseDownloadFolder;

        private string _GoogleVaultDownloadFolderPath
                    = bx.ano(1996983244);

        private GoogleVaultArchiveDestinationFolderType
                    _GoogleVaultArchiveDestinationFolderType
                    = GoogleVaultArchiveDestinationFolderType.EmailLabel;

        private bool _GoogleVaultIncludeChatMessages = true;

        /// <summary>
        /// Four scope names by default. The first argument is also the first entry of
        /// _PstArchiveExportExcludeFolderNames and _O365ArchiveMailboxDataExcludeFolder.
        /// </summary>
        private List<string> _GoogleVaultScopeFilter = new List<string>
            {bx.ano(1996983291),bx.ano(1996983279),bx.ano(1996983267),
             bx.ano(1996983062)};

        private GoogleVaultArchiveFormatType _GoogleVaultArchiveFormatType;

        private ExportChatMessage _GoogleVaultExportChatMessage
                                    = ExportChatMessage.Email;

        /// <summary>
        /// GroupWise archiving includes read items by default; unread, sent, drafts and trash start
        /// excluded.
        /// </summary>
        private bool _GroupWiseArchiveIncludeRead = true;

        /// <summary>
        /// 300,000 ms is five minutes.
        /// </summary>
        private int _GroupWiseExportTimeout = 300000;

        private bool _GroupWiseArchiveIncludeUnread;

        private bool _GroupWiseArchiveIncludeSent;

        private bool _GroupWiseArchiveIncludeDrafts;

        private bool _GroupWiseArchiveIncludeTrash;

        private string _GroupWisePassword = string.Empty;

        private bool _GroupWiseUseIsDownloadableDate = true;

        private bool _GroupWiseUsePortalLayer = true;

        private string _GroupWiseServerName = string.Empty;

        private bool _GroupWiseUseStoreItemDate = true;

        private bool _GroupWiseUseStoreItemNoteAndMailDateBoth = true;

        private string _GroupWiseUserName = string.Empty;

        private bool _GroupWiseUseSsl;

        private string _ProxyGServicesDomain
                    = bx.ano(1996983050);

        /// <summary>
        /// The export platform starts at its enum's zero member; ImportDomain ignores it and looks
        /// only at the import platform.
        /// </summary>
        private MigrationPlatformExport _MigrationPlatformExport;

        private FileSystemArchiveFormatType _FileSystemArchiveFormatType;

        private MigrationFolders _MigrationFolders;

        private bool _ImapExcludeSystemFolders = true;

        private bool _IncludeContacts;

        private bool _IncludeTasks;

        private bool _IncludeNotes;

        private bool _IncludeCompletedItems = true;

        private List<string> _ExcludeMailAddresses
                    = new List<string>();

        private bool _IncludeAppointments = true;

        private SyncEventBehaviour _SyncEventBehaviour;

        private OwnedAppointmentsOnlyMigration _OwnedAppointmentsOnlyMigration;

        private List<string> _ExportFilterList
                    = new List<string>();

        /// <summary>
        /// Eight date bounds form four from/to windows: general, modified, received and sent. Every
        /// from-bound starts at the same early date and every to-bound at the same late date.
        /// DateTime is a value type, so each field holds its own copy, and narrowing one window
        /// leaves the other three unchanged.
        /// </summary>
        private DateTime _ExportFromDate = new DateTime(2000, 1, 1);

        private DateTime _ExportFromModifiedDate = new DateTime(2000, 1, 1);

        private DateTime _ExportFromReceivedDate = new DateTime(2000, 1, 1);

        private DateTime _ExportFromSentDate = new DateTime(2000, 1, 1);

        private DateTime _ExportToDate = new DateTime(2050, 1, 1);

        private DateTime _ExportToModifiedDate = new DateTime(2050, 1, 1);

        private DateTime _ExportToReceivedDate = new DateTime(2050, 1, 1);

        private DateTime _ExportToSentDate = new DateTime(2050, 1, 1);

        private bool _ExportAlsoReceivedItems;

        /// <summary>
        /// 500 items per Google export page.
        /// </summary>
        private int _GoogleExportPageSize = 500;

        private string _GoogleExportUserFilter = bx.ano(1996983200);

        private bool _GoogleExportIncludeSpam;

        /// <summary>
        /// Addresses with no match are left as they were by default; the map that follows starts
        /// empty.
        /// </summary>
        private NonMatchedAddressReplacementBehaviour
                    _NonMatchedAddressReplacementBehaviour
                    = NonMatchedAddressReplacementBehaviour.LeaveOriginal;

        private List<NameValueStringPair> _AddressMap
                                    = new List<NameValueStringPair>();

        private string _O365SecondaryAutoPublicDomain = string.Empty;

        /// <summary>
        /// Address book defaults: groups, contacts and hidden entries off; distribution lists,
        /// public lists, users and the per-user folder and membership lists on.
        /// </summary>
        private bool _ExchangeAddressBookIncludeGroups;

        private bool _ExchangeAddressBookIncludeContacts;

        private bool _ExchangeAddressBookIncludeDistributionList = true;

        private bool _ExchangeAddressBookIncludePublicDistributionList = true;

        private bool _ExchangeAddressBookIncludeUser = true;

        private bool _ExchangeAddressBookIncludeUserManagedFolderList = true;

        private bool _ExchangeAddressBookIncludeUserMemberBelongingList = true;

        private bool _ExchangeAddressBookIncludeUserPublicDistributionBelongingList = true;

        private bool _ExchangeAddressBookIncludeHidden;

        /// <summary>
        /// Contacts, distribution folders and junk emails each start as their own empty list.
        /// </summary>
        private List<string> _ExchangeAddressBookContacts
                                    = new List<string>();

        private List<string> _ExchangeAddressBookDistributionFolders
                                    = new List<string>();

        private List<string> _ExchangeAddressBookJunkEmails
                                    = new List<string>();

        private string _DomainMigrationIdentityMappingFilePath = string.Empty;

        private string _DomainMigrationIdentityMappingFileWatchPath = string.Empty;

        private string _DomainMigrationIdentityMappingSourceFilePath = string.Empty;

        /// <summary>
        /// The tenant id starts as string.Empty, but _MicrosoftGraphAPIClientID has no initializer
        /// and starts null, so checks on the client id have to handle null and not only empty.
        /// </summary>
        private string _MicrosoftGraphAPITenantID = string.Empty;

        private string _MicrosoftGraphAPIClientID;

        /// <summary>
        /// Calendar, mailbox and folder permissions, delegates, rules, signatures and auto-replies
        /// all start with migration off.
        /// </summary>
        private bool _MigrateCalendarPermissions;

        private bool _MigrateMailboxPermissions;

        private bool _MigrateFolderPermissions;

        private AppointmentPrivacy _AppointmentPrivacy;

        private bool _MigrateDelegates;

        /// <summary>
        /// Starts at zero, as does _MailboxFolderDepthLimit below.
        /// </summary>
        private int _CalendarMaximumRecurrences;

        private bool _MigrateRules;

        private bool _MigrateSignatures;

        private int _MailboxFolderDepthLimit;

        private bool _MigrateAutoReply;

        private ArchiveMigration _ArchiveMigration;

        /// <summary>
        /// PersonalFrequent by default, the same as the source-side _SourceAddressBookMigration.
        /// </summary>
        private AddressBookMigration _AddressBookMigration
                    = AddressBookMigration.PersonalFrequent;

        private bool _ExchangeAddressBookUseGal;

        private bool _ExchangeAddressBookIncludeExternal;

        private bool _ExchangeAddressBookGroupsCached = true;

        private bool _ExchangeAddressBookGroupsExpanded = true;

        /// <summary>
        /// Three name/value pairs built with bx.ano. The first two use the same Value argument and
        /// therefore start with equal values. The list belongs to this instance, so editing it
        /// affects only this configuration.
        /// </summary>
        private List<NameValueStringPair> _ExchangeEncryptionOptions
                                    = new List<NameValueStringPair>
                                    {
                                        new NameValueStringPair { Name = bx.ano(1996983101), Value = bx.ano(1996983104) },
                                        new NameValueStringPair { Name = bx.ano(1996983146), Value = bx.ano(1996983104) },
                                        new NameValueStringPair { Name = bx.ano(1996982975), Value = bx.ano(1996982955) }
                                    };

        /// <summary>
        /// Proxy use is off, and the proxy type starts at its enum's zero member.
        /// </summary>
        private bool _UseProxy;

        private ProxyType _ProxyType;

        /// <summary>
        /// NTLM is the file-system default, the same as IMAP's.
        /// </summary>
        private AuthenticationMethod _FileSystemAuthenticationMethod
                                        = AuthenticationMethod.Ntlm;

        private string _FileSystemPassword = string.Empty;

        private string _FileSystemServerName = string.Empty;

        private string _FileSystemUser = string.Empty;

        private bool _FileSystemUseSendDate = true;

        private bool _FileSystemIncludeHiddenFiles;

        private bool _FileSystemIncludeSystemFiles;

        private bool _FileSystemPreserveTimestamps = true;

        private string _FileSystemRootFolderName = bx.ano(1996983022);

        private GroupWiseArchiveNaming _GroupWiseArchiveNaming
                    = GroupWiseArchiveNaming.LabelAndFolderStructure;

        private bool _GroupWiseArchiveIncludeAppointmentsCalendar = true;

        private bool _GroupWiseArchiveIncludeAppointmentsContacts = true;

        /// <summary>
        /// 524,288,000 bytes is 500 × 1024 × 1024, 500 MiB, well within the range of int.
        /// </summary>
        private int _IMAPXYZServerReadBufferSize = 524288000;

        private bool _IMAPXYZUseSsl;

        /// <summary>
        /// Info level; through _log2Nlog this corresponds to LogLevel.Info.
        /// </summary>
        private DebugLevel _IMAPXYZDebugLevel = DebugLevel.info;

        private StorageLocation _IMAPXYZStorageLocation = StorageLocation.Local;

        private string _IMAPXYZStoragePassword = string.Empty;

        private bool _IMAPXYZCompressData;

        private bool _IMAPXYZUseHashData = true;

        private bool _IMAPXYZEncryptData;

        /// <summary>
        /// Shares its bx.ano argument with _NotesLogServerPath, so the two start equal.
        /// </summary>
        private string _OforceVault = bx.ano(1996982806);

        private string _OforcePublicKey = bx.ano(1996982793);

        private int _NotesSleepMillisecondsPer1000MailBoxItems = 10;

        private bool _NotesUseLocalReplica;

        /// <summary>
        /// 250 addresses per batch, while _NotesUpdateAddressBookBatchSize below defaults to
        /// 10,000.
        /// </summary>
        private int _MaximumAddressBatchSize = 250;

        private MessageExportMethod _MessageExportMethod;

        private bool _NotesExportRichText = true;

        private bool _NotesUseIdVault;

        private string _NotesIdFilePath = string.Empty;

        private bool _NotesConvertDocLinks = true;

        private bool _NotesIncludeAttachments = true;

        private bool _NotesIncludeEncrypted;

        private bool _NotesIncludeDrafts;

        private string _NotesPassword = string.Empty;

        private LanguagePreference _LanguagePreference;

        private bool _NotesIncludeArchive;

        private bool _NotesIncludeCalendarHistory;

        private ArchiveMigration _NotesArchiveMigration;

        private NotesNameResolution _NotesSenderNameResolution;

        private NotesNameResolution _NotesRecipientNameResolution;

        private NotesNameResolution _NotesAttendeeNameResolution;

        private NotesSentItemsDestination _NotesSentItemsDestination
                    = NotesSentItemsDestination.SentItemsFolder;

        private bool _ExportNotesContactsAsVCards = true;

        private bool _NotesIncludeJournal;

        private bool _ExportNotesJournalNotes = true;

        private int _NotesUpdateAddressBookBatchSize = 10000;

        /// <summary>
        /// Same PersonalFrequent default as the destination-side _AddressBookMigration.
        /// </summary>
        private AddressBookMigration _SourceAddressBookMigration
                    = AddressBookMigration.PersonalFrequent;

        private bool _SourceExchangeAddressBookIncludeDistributionList = true;

        private string _SourceExchangeAddressBookCollectionPath = string.Empty;

        private List<NameValueStringPair> _SourceExchangeEncryptionOptions
                            = new List<NameValueStringPair>();

        private List<NameValueStringPair> _SourceExchangeAddressBookNoSmtpLookupUserFolderList
                            = new List<NameValueStringPair>();

        private string _SourceExchangeAutoArchiveFolderName = bx.ano(1996982838);

        private string _SourceExchangeAutoPublicDomain = bx.ano(1996982480);

        private string _SourceExchangeAutoPublicUserName = bx.ano(1996982827);

        private bool _SourceExchangeAddressBookIncludeUser;

        /// <summary>
        /// Four default contact folder names. The other source address-book lists here start with
        /// one default entry each or empty.
        /// </summary>
        private List<string> _SourceExchangeAddressBookContacts
                            = new List<string>()
                            {
                                bx.ano(1996982875),bx.ano(1996982862),
                                bx.ano(1996982850),bx.ano(1996982895)
                            };

        private List<string> _SourceExchangeAddressBookDistributionFolders
                            = new List<string>()
                            {
                                bx.ano(1996981656)
                            };

        private List<string> _SourceExchangeAddressBookGroupWiseContactsWiseIdFolders
                            = new List<string>()
                            {
                                bx.ano(1996984815)
                            };

        private List<string> _SourceExchangeAddressBookJunkEmails
                            = new List<string>()
                            {
                                bx.ano(1996981638)
                            };

        private List<string> _SourceExchnangeAddressBookNotesDistributionList
                            = new List<string>()
                            {
                                bx.ano(1996981691)
                            };

        private List<string> _SourceExchangeAddressBookOutlookContactsFolders
                            = new List<string>();

        private List<string> _SourceExchangeAddressBookOutlookDistributionFolders
                            = new List<string>();

        private List<string> _SourceExchangeAddressBookOutlookExchangeDistributionFolders
                            = new List<string>();

        private List<string> _SourceExchangeAddressBookOutlookGroupWiseDistributionFolders
                            = new List<string>();

        /// <summary>
        /// Address book sync covers both directions by default.
        /// </summary>
        private SystemAddressBookSyncType _SystemAddressBookSyncType
                            = SystemAddressBookSyncType.Both;

        private bool _SourceExchangeAddressBookGroupsCached = true;

        private string _SourceExchangeAddressBookSinglePublicFolder = bx.ano(1996981673);

        private string _SourceExchangeAutoArchivePersonalFolder = bx.ano(1996983244);

        private FileSystemArchiveDestinationFolderType _FileSystemArchiveDestinationFolderType;

        private bool _SourceExchangeAdAutoDetectOfflineAddressBook = true;

        /// <summary>
        /// Built from the same four bx.ano arguments as _O365ArchiveMailboxDataExcludeFolder, so
        /// the two lists start with equal contents. They are separate List instances, and changing
        /// one does not change the other.
        /// </summary>
        private List<string> _PstArchiveExportExcludeFolderNames
                        = new List<string>
                        {
                            bx.ano(1996983291), bx.ano(1996981719), bx.ano(1996981704), bx.ano(1996981753)
                        };

        private bool _PstArchiveIncludeSubfolders;

        private PstArchiveNaming _PstArchiveNaming
                = PstArchiveNaming.OriginalLabelAndFolderStructure;

        private bool _PstArchiveSplitBySize;

        private List<String> _validUnicodeCharCodesList = new List<string>()
        {
            bx.ano(1996981741), bx.ano(1996981719),
            bx.ano(1996981704), bx.ano(1996981729),
            bx.ano(1996981517), bx.ano(1996981563),
            bx.ano(1996981547), bx.ano(1996981594),
            bx.ano(1996981581), bx.ano(1996981569)
        };

        /// <summary>
        /// The source and destination property lists are each filled by their own call to
        /// GetDefaultExtendedMapiPropertyNames.
        /// </summary>
        private List<ExtendedMapiPropertyName> _SourceEWSPropertyConfiguration
                            = ExtendedMapiPropertyDefinitions
                              .GetDefaultExtendedMapiPropertyNames();

        /// <summary>
        /// 120,000 bytes and three consecutive failures. _SourceExchangeMaximumConsecutiveFailures
        /// defaults to ten, and these two fields are separate from it.
        /// </summary>
        private int _SourceExchangeWsMaximumRequestSoapSizeInBytes = 120000;

        private int _SourceExchangeWsMaximumConsecutiveFailures
                        = 3;

        private string _SourceExchangeFilterCustomId = string.Empty;

        private string _SourceExchangeFilterUserEmail = string.Empty;

        private StubArchiveType _SourceStubArchiveType;

        private List<ExtendedMapiPropertyName> _DestinationEWSPropertyConfiguration
                        = ExtendedMapiPropertyDefinitions
                          .GetDefaultExtendedMapiPropertyNames();

        /// <summary>
        /// Destination counterpart with the same defaults: 120,000 bytes and three failures.
        /// </summary>
        private int _DestinationExchangeWsMaximumRequestSoapSizeInBytes = 120000;

        private int _DestinationExchangeWsMaximumConsecutiveFailures
                        = 3;

        private string _DestinationMailboxMSExchangeGuid = string.Empty;

        private string _DestinationUserPrincipalName = string.Empty;

        private StubArchiveType _DestinationStubArchiveType;

        private PrimaryContactType _PrimaryContactType;

        private bool _ResolveContactsByPrimaryType;

        /// <summary>
        /// Standard time-zone association is on by default.
        /// </summary>
        private bool _AutoAssociateStandardTimeZone
                    = true;

        private bool _CalendarIncludeRecurrenceExceptions;

        private bool _CalendarIncludeCancelledMeetings;

        private List<string> _CalendarExcludedCategories = new List<string>();

        private string _CalendarDefaultCategory = bx.ano(1996981621);

        private bool _CalendarUseOrganizerTimeZone;

        private bool _CalendarMigrateAttendees = true;

        private bool _CalendarSendInvitations;

        /// <summary>
        /// Mail, calendar, contacts, tasks, notes, documents, sites, groups, shared mailboxes and
        /// resource mailboxes are migrated by default; journal is not.
        /// </summary>
        private bool _MigrateCalendar = true;

        private bool _MigrateContacts = true;

        private bool _MigrateTasks = true;

        private bool _MigrateNotes = true;

        private bool _MigrateMail = true;

        private bool _MigrateJournal;

        private bool _MigrateDocuments = true;

        private bool _MigrateSites = true;

        private bool _MigrateGroups = true;

        private bool _MigrateSharedMailboxes = true;

        private bool _MigrateResourceMailboxes = true;

        /// <summary>
        /// Reporting is enabled, includes errors and sends email by default. The output folder,
        /// file name and address start empty, and _ReportTitle has no initializer, so it is null.
        /// </summary>
        private string _ReportOutputFolder = string.Empty;

        private bool _ReportIncludeDetails;

        private bool _ReportEnabled = true;

        private bool _ReportIncludeWarnings;

        private bool _ReportIncludeSkippedItems;

        private bool _ReportIncludeErrors = true;

        private ReportFormatType _ReportFormatType;

        private string _ReportFileName = string.Empty;

        private string _ReportEmailAddress = string.Empty;

        private bool _ReportSendEmail = true;

        private string _ReportTitle;

        private bool _PowerShellUseRemoting;

        private bool _PowerShellRunAsAdministrator;

        private bool _PowerShellLogOutput;

        private bool _PowerShellStopOnError;

        private bool _PowerShellEnabled = true;

        private bool _PowerShellCaptureOutput = true;

        /// <summary>
        /// 20,971,520 bytes is 20 × 1024 × 1024, 20 MiB; _DocumentMaximumFileSize uses the same
        /// number.
        /// </summary>
        private int _PowerShellMaximumOutputSize = 20971520;

        /// <summary>
        /// The List constructor copies the default variables into a list owned by this instance, so
        /// adding or removing entries does not alter
        /// PowerShellDefaultScripts.DefaultPowerShellVars.
        /// </summary>
        private List<NameValueStringPair> _PowerShellVariables
                         = new List<NameValueStringPair>(PowerShellDefaultScripts.DefaultPowerShellVars);

        /// <summary>
        /// Pre- and post-migration scripts run Always and the main script OnCompletion, while the
        /// cleanup condition has no initializer and starts at SimpleRunCondition's zero member.
        /// </summary>
        private SimpleRunCondition _PowerShellPreMigrationRunCondition = SimpleRunCondition.Always;

        private SimpleRunCondition _PowerShellPostMigrationRunCondition = SimpleRunCondition.Always;

        private RunCondition _PowerShellScriptRunCondition = RunCondition.OnCompletion;

        private SimpleRunCondition _PowerShellCleanupRunCondition;

        /// <summary>
        /// The custom time-zone id and _CalendarCustomStandardTimeZoneID start from the same bx.ano
        /// argument.
        /// </summary>
        private string _CalendarCustomTimeZoneID = bx.ano(1996981600);

        private string _CalendarCustomTimeZoneName
                        = bx.ano(1996981970);

        private string _CalendarCustomTimeZoneDisplayName = string.Empty;

        private string _CalendarCustomTimeZoneDaylightName = bx.ano(1996981221);

        /// <summary>
        /// Also built from DefaultPowerShellVars, so it starts with the same entries as
        /// _PowerShellVariables but in its own list.
        /// </summary>
        private List<NameValueStringPair> _O365SourceEWSPropertyConfiguration
                         = new List<NameValueStringPair>(PowerShellDefaultScripts.DefaultPowerShellVars);

        private string _CalendarCustomStandardTimeZoneID = bx.ano(1996981600);

        private string _CalendarCustomStandardTimeDisplayName = bx.ano(1996981065);

        private bool _CalendarCustomTimeZoneUseDisplayNameInCreate = true;

        /// <summary>
        /// Casting the literal 1 gives whichever StandardTimeZone member has the underlying value
        /// 1. If no member has it, the field still holds 1 as an unnamed value, because C# does not
        /// check casts to enums.
        /// </summary>
        private StandardTimeZone _DefaultTimeZoneForManagedMailbox
                        = (StandardTimeZone)1;

        /// <summary>
        /// Same bx.ano argument as _CalendarCustomStandardTimeDisplayName, so both display names
        /// start equal.
        /// </summary>
        private string _CalendarSystemStandardTimeZoneDisplayName
                        = bx.ano(1996981065);

        private bool _CalendarUseO365DefaultEWSTimeZone = true;

        private bool _CalendarIncludePrivateItems;

        private bool _CalendarIncludeDeclinedItems;

        private RecoverableItemsDestination _RecoverableItemsDestination;

        /// <summary>
        /// Two location filters are present by default, but _CalendarFilterByLocation starts false.
        /// </summary>
        private List<string> _CalendarLocationFilters = new List<string>()
        {
            bx.ano(1996981105),bx.ano(1996981088)
        };

        private bool _CalendarFilterByLocation;

        private List<string> _CalendarSubjectFilters = new List<string>();

        private bool _Office365ConvertFileAttachmentsToEmails = true;

        private string _O365DocumentExportExpectedFileTypes
                    = bx.ano(1996980881);

        private bool _O365DocumentExportEnabled;

        private string _O365DocumentExportFileLocation = string.Empty;

        private List<NameValueStringPair> _NotesItemTypes = new List<NameValueStringPair>();

        /// <summary>
        /// Same four bx.ano arguments as _PstArchiveExportExcludeFolderNames, kept in its own list
        /// instance.
        /// </summary>
        private List<string> _O365ArchiveMailboxDataExcludeFolder
                    = new List<string>
                    {
                        bx.ano(1996983291),bx.ano(1996981719),
                        bx.ano(1996981704), bx.ano(1996981753)
                    };

        private bool _O365ArchiveMailboxIncludeSubfolders;

        private bool _PstArchiveIncludeCalendar;

        private string _PstArchiveMailboxAddress = bx.ano(1996980920);

        private bool _PstArchiveIncludeContacts;

        private string _PstArchiveO365DataDateLimit = bx.ano(1996980900);

        private TimePeriod _PstArchiveTimePeriod;

        private bool _PstArchiveRepairBeforeExport = true;

        private bool _PstArchiveSkipValidation = true;

        private bool _SmartContactEnabled;

        private bool _SmartContactIncludeGroups;

        private bool _SmartContactIncludeExternal;

        private bool _SmartContactIncludeInternal;

        private bool _SmartContactUpdateExisting;

        /// <summary>
        /// The library location, the Exchange location and the archive watermarks each start as a
        /// one-entry list built from the same bx.ano argument, and each is a separate list.
        /// </summary>
        private List<string> _SmartContactDatabaseLibraryLocation
                    = new List<string>()
                    {
                        bx.ano(1996980951)
                    };

        private List<string> _SmartContactDatabaseFolderLink = new List<string>();

        private List<string> _SmartContactDatabaseExchangeLocation
                    = new List<string>()
                    {
                        bx.ano(1996980951)
                    };

        private List<string> _SmartContactDatabaseWebDavUrl = new List<string>();

        private DocumentFilterDateType _DocumentFilterDateType;

        private List<string> _SmartContactDatabaseSharedLocation = new List<string>();

        private bool _SmartContactArchiveEnabled;

        private bool _SmartContactArchiveDeletedItemsOnly = true;

        private bool _SmartContactArchiveRecentMailOnly = true;

        private List<string> _SmartContactArchiveWatermarks = new List<string>
        {
            bx.ano(1996980951)
        };

        /// <summary>
        /// Documents are collected by folder name by default, and the migration type starts as
        /// None.
        /// </summary>
        private DocumentCollectionType _DocumentCollectionType
                    = DocumentCollectionType.FolderName;

        private string _DocumentNameFieldClusters = bx.ano(1996980941);

        private bool _DocumentRemoveFormatting = true;

        private DocumentMigrationType _DocumentMigrationType
                    = DocumentMigrationType.None;

        private bool _DocumentIncludeVersions = true;

        private bool _DocumentIncludeMetadata = true;

        private DocumentEmailSharingType _GoogleDriveDocumentEmailSharingType;

        private DocumentEmailSharingType _OneDriveDocumentEmailSharingType;

        private DocumentEmailSharingType _GoogleVaultDocumentEmailSharingType = DocumentEmailSharingType.Share;

        private DocumentEmailSharingType _SharePointDocumentEmailSharingType = DocumentEmailSharingType.Share;

        /// <summary>
        /// 20 MiB, the same cap as _PowerShellMaximumOutputSize.
        /// </summary>
        private int _DocumentMaximumFileSize = 20971520;

        /// <summary>
        /// No initializer, so it is null rather than empty.
        /// </summary>
        private string _DocumentDefaultOwner;

        private bool _GoogleVaultIncludeExcludedUsers = true;

        private bool _DocumentIncludePermissions = true;

        private bool _DocumentIncludeSharedFiles;

        private bool _DocumentIncludeTrashedFiles;

        private bool _DocumentConvertGoogleFormats = true;

        private bool _DocumentPreserveFolderStructure = true;

        private bool _DocumentIncludeShortcuts;

        private bool _DocumentIncludeComments;

        private bool _DocumentSkipExistingFiles = true;

        private bool _DocumentOverwriteExisting;

        /// <summary>
        /// The Gmail API is the default email export API.
        /// </summary>
        private GoogleExportEmailApi _GoogleExportEmailApi
                    = GoogleExportEmailApi.GMailAPI;

        private bool _GoogleExportIncludeLabels = true;

        /// <summary>
        /// Starts at zero, like the other number fields without an initializer.
        /// </summary>
        private long _GoogleExportMaximumMessageSize;

        private bool _GoogleExportIncludeChats;

        private bool _GoogleExportIncludeTrash;

        private string _MappingFilePath = bx.ano(1996980988);

        /// <summary>
        /// The three Unix save intervals each default to 100.
        /// </summary>
        private int _UnixFileSystemDirectoryDeltaSaveInterval = 100;

        private int _UnixFileSystemExcludedFilterSaveInterval = 100;

        private bool _UnixFileSystemFollowSymlinks;

        private int _UnixFileSystemFileSaveInterval = 100;

        private bool _UnixFileSystemIncludeHiddenFiles;

        private bool _UnixFileSystemPreservePermissions = true;

        private bool _GoogleSharedDriveIncludeMembers;

        private bool _GoogleSharedDriveIncludeExternalMembers;

        private bool _GoogleSharedDriveMigratePermissions = true;

        private bool _GoogleSharedDriveCreateDrives;

        private bool _GoogleSharedDriveRenameDrives;

        private bool _GoogleSharedDriveRestrictSharing;

        private bool _GoogleSharedDriveIncludeFiles = true;

        private bool _GoogleSharedDriveIncludeTrashed;

        /// <summary>
        /// The file permission model is File, and the folder model starts at its enum's zero
        /// member.
        /// </summary>
        private GoogleSharedDriveFilePermissionsModel _GoogleSharedDriveFilePermissionsModel
                    = GoogleSharedDriveFilePermissionsModel.File;

        private GoogleSharedDriveFolderPermissionsModel _GoogleSharedDriveFolderPermissionsModel;

        private bool _GoogleSharedDriveIncludeFolders = true;

        private List<string> _GoogleSharedDriveFilterList = new List<string>();

        private GoogleSharedDriveDomainMigrationOperation _GoogleSharedDriveDomainMigrationOperation;

        private bool _GoogleSharedDriveUpdateDomain;

        private bool _GoogleSharedDriveIncludeOrphans;

        private bool _GoogleSharedDriveSkipExisting;

        private int _GoogleSharedDriveMaximumMemberCount;

        private bool _NotesIncludeMailFolders = true;

        private bool _NotesIncludeViews = true;

        private bool _NotesUseServerTime;

        private bool _NotesIncludeReplicationConflicts;

        private bool _NotesIncludeDeletionStubs;

        private bool _NotesIncludeSoftDeleted;

        private bool _NotesMultiModeEnabled = true;

        /// <summary>
        /// 250 ms delay.
        /// </summary>
        private int _NotesMultiModeDelayMilliseconds = 250;

        private bool _FileSystemUnzipEnabled;

        private bool _FileSystemDeleteUnzippedFiles;

        /// <summary>
        /// SQLite by default.
        /// </summary>
        private DatabasePlatform _UnixExportType
                            = DatabasePlatform.SQLite;

        /// <summary>
        /// 30,000 ms is thirty seconds. The stall timeout that follows, 600, has no unit in its
        /// name.
        /// </summary>
        private int _FileSystemUnzipTimeoutInMilliseconds = 30000;

        private int _FileSystemUnzipProcessingStallTimeout = 600;

        private bool _FileSystemUnzipRecursive;

        private bool _FileSystemUnzipOverwrite;

        private bool _FileSystemUnzipIncludeNested;

        private string _FileSystemUnzipFile = bx.ano(1996980969);

        /// <summary>
        /// A Guid with no initializer is Guid.Empty, all zeros, until assigned.
        /// </summary>
        private Guid _MigrationJobGuid;

        private bool _ExchangeAddressBookUseRecipientCache = true;

        private string _NotesLogServerPath = bx.ano(1996982806);

        private bool _NotesLogServerEnabled;

        private bool _NotesLogIncludeDetails = true;

        /// <summary>
        /// No initializer, so it is null.
        /// </summary>
        private string _NotesLogFileName;

        private FolderContext _FolderContext;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// All field initializers above run before this body, so every default is already in place
        /// when the body starts.
        /// </summary>
        public Configuration()
        {
            // These three properties are set to false before InitStorageContext runs, so that call
            // sees them already false.
            ExchangeWsIncludePublicFoldersList = false;
            ExchangeWsIncludePublicFoldersListExport = false;
            ZimbraUseSoapDate = false;
            // Storage context setup is the last step of construction.
            InitStorageContext();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Private property around _Id, so only code inside Configuration can read or change the
        /// identifier.
        /// </summary>
        private string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// Read-only view of _EncryptSecureData: it has a getter and no setter.
        /// </summary>
        public bool EncryptSecureData
        {
            get { return _EncryptSecureData; }
        }

        /// <summary>
        /// Returns the domain setting of the import target, chosen from _MigrationPlatformImport.
        /// For example, a platform accepted by IsDropboxImport but not by the two earlier helpers
        /// returns DropboxDomain.
        /// </summary>
        public string ImportDomain
        {
            get
            {
                // The checks run in order: Google first, then Exchange Web Services, then Dropbox.
                // If a platform satisfied more than one helper, the first match would decide the
                // result.
                if (PlatformVersionHelper.IsGoogleImportPlatform(_MigrationPlatformImport))
                {
                    return GMailDomain;
                }
                else if (PlatformVersionHelper.IsExchangeWSImportPlatform(_MigrationPlatformImport))
                {
                    return ExchangeWsDomainName;
                }
                else if (PlatformVersionHelper.IsDropboxImport(_MigrationPlatformImport))
                {
                    return DropboxDomain;
                }
                else
                {
                    // Returns an empty string rather than null for any platform none of the three
                    // helpers accepts, so callers can use the result without a null check.
                    return string.Empty;
                }
            }
        }

        #endregion Properties
    }
}
