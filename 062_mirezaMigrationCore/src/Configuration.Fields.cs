using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Core
{
    /// <summary>
    /// The backing fields of the configuration properties, which the other parts of the class
    /// read and write but which were missing from the tree. Each has the type of the property it
    /// backs; a setting that the configuration file does not give keeps the default of its type.
    /// Properties that own one of the named default fields of Configuration.2.cs read that one.
    /// </summary>
    public partial class Configuration
    {
        private static readonly NLog.Logger byz = NLog.LogManager.GetLogger(nameof(Configuration));

        /// <summary>Default message size limit: 512 MiB, the largest value Redis stores.</summary>
        private int bzh = 512 * 1024 * 1024;

        /// <summary>NLog level of each TraceLevel setting.</summary>
        private readonly Dictionary<DebugLevel, NLog.LogLevel> bzf = new Dictionary<DebugLevel, NLog.LogLevel>
        {
            { DebugLevel.Off, NLog.LogLevel.Off },
            { DebugLevel.Error, NLog.LogLevel.Error },
            { DebugLevel.Warning, NLog.LogLevel.Warn },
            { DebugLevel.Information, NLog.LogLevel.Info },
            { DebugLevel.Debug, NLog.LogLevel.Debug },
            { DebugLevel.Trace, NLog.LogLevel.Trace },
        };

        /// <summary>Version of the configuration file that was read.</summary>
        private Version bza;

        /// <summary>Users by export name and by import name, built on first lookup.</summary>
        private Dictionary<string, UserConfiguration> bzr;
        private Dictionary<string, UserConfiguration> bzs;

        private string _id;

        /// <summary>Users by lower-case import name, built on first lookup.</summary>
        private Dictionary<string, UserConfiguration> userIdToConfigurationDictionary;

        private bool cya; // ProgressStatsEnabled

        private string _configurationName; // ConfigurationName
        private int _userProcessedCount; // UserProcessedCount
        private string bzk; // LicenseKey
        private int bzm; // GoogleEmailImportThreadCount
        private List<UserConfiguration> bzu; // NoneMigratingUserConfigurations
        private string bzv; // GmailBaseMailUrl
        private string bzw; // GmailBaseMailUrl2
        private string bzy; // GMailTestName
        private string caa; // ImportGoogleCertificatePath
        private string cab; // ImportGoogleJsonPath
        private GoogleAuthenticationMethod cad; // GoogleImportAuthenticationMethod
        private int cae; // GMailMaxBatchCount
        private int caf; // GMailRetryCount
        private int cag; // GMailLockRetryCount
        private bool cah; // GMailUseGzip
        private GoogleAuthenticationMethod cai; // GoogleExportAuthenticationMethod
        private string cak; // ExportGoogleJsonPath
        private int cam; // GoogleMaxRetryAfterSleepTime
        private string can; // ExchangeServerAddress
        private string cao; // ExchangeUsername
        private string cap; // ExchangePassword
        private string car; // ScalixServerAddress
        private int cas; // ScalixServerPort
        private string cat; // ScalixUsername
        private string cau; // ScalixPassword
        private ConnectionProtocol caw; // ScalixConnectionProtocol
        private string cax; // ScalixTestUsername
        private string cbe; // GroupwiseAdminDomainPath
        private string cbf; // GroupWiseTreeName
        private string cbg; // GroupwiseUserName
        private string cbh; // GroupwisePassword
        private bool cbi; // GroupWiseUsersFromSystemAddressBook
        private string cbl; // NotesAdminUsername
        private string cbm; // NotesAdminPassword
        private string cbn; // NotesUserDatabase
        private string cbo; // NotesUserView
        private string cbp; // NotesResourceDatabase
        private List<string> cbq; // NotesResourceViews
        private string cbr; // NotesImportNameField
        private string cbs; // NotesWindowsUserName
        private string cbt; // NotesWindowsPassword
        private LogonType cbu; // NotesLogonType
        private string cbw; // GoogleExportTestName
        private bool cby; // GmailDiscoveryThrottleEnabled
        private int cbz; // GmailDiscoveryRequestPerSecondLimit
        private int cca; // GmailDiscoveryRequestPerHundredSecondsLimit
        private O365Plan ccb; // Office365PlanOption
        private string cce; // ExchangeWsAdminName
        private string ccf; // ExchangeWsAdminPassword
        private string cch; // MicrosoftGraphClientId
        private string cci; // MicrosoftGraphClientIdDelegated
        private string ccj; // MicrosoftGraphClientSecret
        private string ccl; // Office365GroupDocumentLibraryName
        private string ccm; // MicrosoftGraphPfxCertificatePath
        private string ccn; // MicrosoftGraphPfxCertificatePassword
        private string cco; // Office365GroupEmail
        private int ccp; // MicrosoftGraphPageSize
        private int ccr; // MicrosoftGraphRetryCount
        private string ccs; // ExchangeWsTestUserName
        private long ccu; // ExchangeWsMaxWaitTime
        private bool ccw; // ExchangeWsUseLoggedInCredentials
        private string ccx; // ExchangeWsDirectEWSUrl
        private bool ccy; // ExchangeWsIncludePublicFoldersList
        private string ccz; // SharePointAdminUrl
        private AzureEnvironment cda; // AzureEnvironment
        private bool cdb; // SharePointHybrid
        private bool cdd; // PreviousDocumentVersionsEnabled
        private bool cde; // SharePointOnlineMigrationApi
        private int cdf; // SharePointOnlineMigrationApiMaxPackageItems
        private long cdg; // SharePointOnlineMigrationApiMaxPackageSize
        private mireza.Common.SharePointMigrationApiStorage cdh; // SharePointOnlineMigrationApiStorage
        private string cdi; // SharePointOnlineMigrationApiStorageAccountName
        private string cdj; // SharePointOnlineMigrationApiStorageAccountKey
        private int cdk; // SharePointOnlineMigrationApiStorageRetryBackoffSeconds
        private int cdl; // SharePointOnlineMigrationApiStorageRetryCount
        private bool cdm; // SharePointOnlineMigrationApiExport
        private string cdn; // SharePointOnlineMigrationApiStorageAccountNameExport
        private string cdo; // SharePointOnlineMigrationApiStorageAccountKeyExport
        private int cdp; // SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport
        private int cdq; // SharePointOnlineMigrationApiStorageRetryCountExport
        private int cds; // SharePointTimeout
        private bool cdt; // SharePointProvisionOneDriveSite
        private int cdu; // SharePointProvisionSitesTimeoutCheck
        private bool cdv; // SharePointEducationLicense
        private string cdw; // SharePointMySitesUrlExport
        private bool cdx; // SharePointTruncateFolder
        private bool cdy; // SharePointPatchPermissions
        private bool cdz; // SharePointDocumentMetadata
        private bool cea; // SharePointPreserveFileCreatedModifiedDates
        private string ceb; // SharePointTopLevelFolder
        private string cec; // OrphanedItemsFolder
        private bool ced; // ExchangeWsAnchorMailbox
        private mireza.Common.OfficeAppointmentBodyType cee; // OfficeAppointmentBodyType
        private O365Plan cef; // Office365PlanOptionExport
        private string cei; // ExchangeWsAdminNameExport
        private string cej; // ExchangeWsAdminPasswordExport
        private string cek; // MicrosoftGraphClientIdExport
        private string cel; // MicrosoftGraphClientSecretExport
        private string cem; // SharePointDefaultDocumentLibraryNameExport
        private string cen; // MicrosoftGraphPfxCertificatePathExport
        private string ceo; // MicrosoftGraphPfxCertificatePasswordExport
        private string cep; // Office365GroupEmailExport
        private int ceq; // MicrosoftGraphPageSizeExport
        private int cer; // MicrosoftGraphTimeoutExport
        private int ces; // MicrosoftGraphRetryCountExport
        private string ceu; // ExchangeWsTestUserNameExport
        private string cev; // ExchangeWsPublicFolderUserNameExport
        private long cex; // ExchangeWsMaxWaitTimeExport
        private bool cez; // ExchangeWsUseLoggedInCredentialsExport
        private string cfa; // ExchangeWsDirectEWSUrlExport
        private bool cfb; // ExchangeWsIncludePublicFoldersListExport
        private string cfc; // SharePointAdminUrlExport
        private AzureEnvironment cfd; // AzureEnvironmentExport
        private bool cfe; // SharePointHybridExport
        private int cff; // SharePointRetryCountExport
        private int cfg; // SharePointTimeoutExport
        private string cfh; // SharePointMySitesUrl
        private int cfi; // SharePointBatchSizeExport
        private bool cfj; // ExchangeWsAnchorMailboxExport
        private RecoverableItemsMigration cfk; // ExchangeWsIncludeRecoverableMailItems
        private string cfl; // ExchangeWsRecoverableMailItemsLabel
        private DocumentEmailSharingType cfm; // SharePointDocumentSharingType
        private bool cfn; // SharePointIncludeTeamSitesUserListExport
        private bool cfs; // ImapSSL
        private string cfu; // ImapTestName
        private string cfv; // ImapTestPassword
        private int cfz; // OracleCommunicationsServerPort
        private string cgb; // OracleCommunicationsAdminPassword
        private bool cgc; // OracleCommunicationsSSL
        private ImapAuthentication cgd; // OracleCommunicationsAuthentication
        private string cge; // OracleCommunicationsTestName
        private string cgf; // OracleCommunicationsTestPassword
        private int cgg; // OracleCommunicationsServerConnectTimeout
        private int cgh; // OracleCommunicationsServerReadTimeout
        private string cgi; // OracleCommunicationsContactsRestEndpoint
        private string cgj; // OracleCommunicationsContactsUsername
        private string cgk; // OracleCommunicationsContactsPassword
        private int cgl; // OracleCommunicationsContactsBatchSize
        private string cgm; // OracleCommunicationsCalendarEndpoint
        private string cgn; // OracleCommunicationsCalendarUsername
        private string cgo; // OracleCommunicationsCalendarPassword
        private List<string> cgp; // OracleCommunicationsCalendarExclusions
        private string cgx; // ZimbraTestUserName
        private int cgz; // DropboxTimeoutExport
        private string cha; // DropboxTeamMemberFileAccessTokenExport
        private string chb; // DropboxAuthorisationCodeExport
        private string chc; // DropboxAdminEmailExport
        private int chd; // DropboxRetryCountExport
        private string che; // DropboxTestUserNameExport
        private string chf; // DropboxTeamFolderOwnerExport
        private int chg; // DropboxMaximumResultsPerRequestExport
        private string chh; // DropboxDomain
        private string chj; // BoxAdminEmailExport
        private int chk; // BoxRetryCountExport
        private int chl; // BoxTimeoutExport
        private string chm; // BoxRedirectUriExport
        private string chn; // BoxAuthorisationCodeExport
        private string cho; // BoxTestUserNameExport
        private bool chp; // UseJWTAuthentication
        private string chq; // JWTConfigurationFile
        private string chu; // SharePointOnPremiseCentralAdministrationUrlExport
        private string chv; // SharePointOnPremiseTestUserNameExport
        private string chw; // SharePointOnPremiseTestTeamSiteExport
        private string chx; // SharePointOnPremiseMySiteUrlExport
        private int chy; // SharePointOnPremiseRetryCountExport
        private string cia; // SharePointOnPremiseTeamSiteUrlExport
        private int cib; // SharePointOnPremiseBatchSizeExport
        private DocumentEmailSharingType cic; // SharePointOnPremiseDocumentSharingType
        private bool cid; // SharePointOnPremiseIncludeSubSiteCollections
        private List<string> cie; // SharePointOnPremiseDocumentLibraryBaseTemplateExport
        private string cii; // GoogleVaultExportMailSearchTerm
        private string cij; // GoogleVaultExportChatSearchTerm
        private string cik; // GoogleVaultExportDriveSearchTerm
        private int cin; // GoogleVaultExportConcurrentDownloadLimit
        private string cio; // GoogleVaultExportTimeZone
        private bool cip; // GoogleVaultExportPreserveMattersOnCompletion
        private string ciq; // GoogleVaultArchiveLabel
        private bool cis; // GoogleVaultArchiveAutoMessageIds
        private List<string> cit; // GoogleVaultArchiveSpecialFolderNames
        private bool ciu; // GoogleVaultMigrateSpam
        private bool ciw; // CreateOffice365Group
        private int cix; // Office365GroupTimeoutCheck
        private bool ciy; // TeamsDirectMigration
        private bool ciz; // FinalizeTeamsDirectMigration
        private bool cja; // RehydrateTeamsPrivateChats
        private bool cjb; // ExportTeamsPlanner
        private bool cjc; // ExportTeamChannelTabs
        private bool cjd; // ExportMailboxRules
        private TeamsApiLicensingModelType cje; // TeamsApiLicensingModel
        private bool cjk; // AzureStorageUseObjectCachingImport
        private bool cjl; // AzureStorageCompressObjectsImport
        private string cjm; // AzureStorageEncryptionKeyUrlImport
        private string cjn; // AzureStorageEncryptionClientIdImport
        private string cjo; // AzureStorageEncryptionClientSecretImport
        private string cjp; // AzureCloudStorageEncryptionKeyPathImport
        private string cjv; // AzureStorageEncryptionKeyUrlExport
        private string cjw; // AzureStorageEncryptionClientIdExport
        private string cjx; // AzureStorageEncryptionClientSecretExport
        private string cjy; // AzureCloudStorageDecryptionKeyPathExport
        private string ckb; // GoogleCloudStoragePrivateKeyPathImport
        private string ckc; // GoogleCloudStorageJsonKeyPathImport
        private GoogleAuthenticationMethod ckd; // GoogleCloudStorageAuthenticationMethodImport
        private string clp; // SharePointTeamSiteUrlExport
        private string clq; // SharePointTeamSiteUrl
        private ExchangeCredentialMethod clr; // ExchangeWsCredentialMethodExport
        private ExchangeCredentialMethod cls; // ExchangeWsCredentialMethod
        private ExchangeWSAuthenticationMethod clu; // ExchangeWsAuthenticationMethod
        private ExchangeWSAuthenticationMethod clv; // ExchangeWsAuthenticationMethodExport
        private bool clw; // CacheUsersAndGroups
        private int cnd; // MaxAppointmentAttendees
        private string cne; // GoogleImportDefaultTimezone
        private bool cnf; // PrefixPersonalFolders
        private NonMatchedAddressReplacementBehaviour cng; // NonMatchedAddressReplacementBehaviour
        private List<NameValueStringPair> cnh; // DomainReplacements
        private string cni; // DomainReplacementsFile
        private bool cnj; // DomainReplacementsFromCsvOnly
        private bool cnk; // DomainReplacementEmail
        private bool cnl; // DomainReplacementAppointment
        private bool cnm; // DomainReplacementContact
        private bool cnn; // DomainReplacementUser
        private bool cno; // DomainReplacementDocument
        private bool cnp; // DomainReplacementTask
        private bool cnq; // DomainReplacementSite
        private bool cnr; // CreateAddressBookGroups
        private bool cns; // AutoRestartCrashedUsers
        private bool cnt; // ForceFailedItemsIfAny
        private AppointmentPrivacy cnu; // AppointmentPrivacy
        private bool cnv; // ForceAppointmentAcceptance
        private bool cnw; // ForceBusyStatus
        private int cnx; // GoogleEmailMigrationDelay
        private bool cny; // GoogleExportMailLimitedScopes
        private bool cnz; // GoogleImportMailLimitedScopes
        private int coa; // EmailMaxBatchCount
        private ArchiveMigration cob; // ArchiveMigration
        private bool cod; // RecordAllResults
        private bool coe; // RecordDocumentIds
        private bool cof; // IncludeDocumentMappingsInReport
        private List<NameValueStringPair> cog; // ResultReplacements
        private ProxyType coh; // DefaultProxy
        private string coi; // ProxyAddress
        private bool com; // MigrateSharedContacts
        private string con; // GroupWiseArchiveName
        private bool cop; // GroupWiseMigrateAppointmentAttachments
        private bool coq; // GroupWiseUseMailExpandedRecipients
        private int cor; // GroupWiseMaxOverallAttachmentSize
        private bool cos; // GroupWiseMaintainCabinetNameInFolderHierarchy
        private bool cou; // TraceGoogleWebRequests
        private bool cov; // TraceMicrosoftGraphWebRequests
        private string cox; // StorageLocationFolder
        private bool coy; // CreateUsers
        private bool coz; // CheckUsersExist
        private bool cpa; // CheckServicesEnabled
        private string cpb; // HttpScheme
        private bool cpd; // MemoryUsageCheck
        private int cpe; // MemoryUsageMinimumAvailableMemoryInMBytes
        private MessageExportMethod cpf; // AlternateMessageExport
        private bool cpg; // ExportAllGroupMembers
        private bool cph; // ScalixExportAllGroupMembers
        private bool cpi; // PlainTextOnly
        private bool cpj; // GroupWiseServerMimeGeneration
        private LanguagePreference cpk; // GroupWiseFieldsLanguagePreference
        private bool cpl; // ArchiveInboxEmail
        private bool cpm; // InboxSubFolderLabels
        private ArchiveMigration cpn; // NotesArchiveMigration
        private NotesNameResolution cpo; // NotesNameResolutionEmail
        private NotesNameResolution cpp; // NotesNameResolutionAppointments
        private NotesNameResolution cpq; // NotesNameResolutionContacts
        private bool cps; // NotesConvertToMime
        private bool cpt; // NotesUseDateFilteredView
        private bool cpu; // NotesRemoveXHeaders
        private bool cpw; // NotesExportAllGroupMembers
        private string cpx; // NotesDomainReplacement
        private List<NameValueStringPair> cpy; // NotesCustomViews
        private List<NameValueStringPair> cpz; // NotesServerToIPMapping
        private string cqa; // NotesGroupsView
        private string cqb; // NotesPeopleView
        private string cqc; // NotesResourceCalendarView
        private bool cqd; // NotesIgnoreResourceAppointmentsWithoutConfig
        private List<string> cqe; // NotesMailFormTypes
        private List<string> cqf; // NotesAppointmentFormTypes
        private List<string> cqg; // NotesGroupFormTypes
        private List<string> cqh; // NotesContactFormTypes
        private List<string> cqi; // NotesResourceFormTypes
        private List<string> cql; // ExcludedSyncAddresses
        private List<string> cqm; // ExcludedFrequentContactAddresses
        private bool cqo; // UseMyContacts
        private string cqp; // PstArchiveLabel
        private string cqq; // FileSystemArchiveLabel
        private FileSystemArchiveDestinationFolderType cqr; // FileSystemArchiveDestinationFolderType
        private bool cqs; // FileSystemArchiveAutoMessageIds
        private List<string> cqt; // FileSystemArchiveSpecialFolderNames
        private bool cqv; // PstIncludeFolderWithMissingContainerClass
        private List<string> cqw; // PstSpecialFolderNames
        private List<ExtendedMapiPropertyName> cqx = new List<ExtendedMapiPropertyName>(); // PstExtendedMapiProperties (read as JSON; a file without it leaves this list)
        private int cqy; // PstArchive2AnywhereTimeout
        private int cqz; // PstArchive2AnywhereRetry
        private string cra; // PstArchive2AnywhereUri
        private string crb; // PstArchive2AnywhereApiKey
        private StubArchiveType crc; // PstArchive2AnywhereType
        private List<ExtendedMapiPropertyName> crd = new List<ExtendedMapiPropertyName>(); // ExtendedMapiProperties
        private int cre; // ExchangeWsArchive2AnywhereTimeout
        private int crf; // ExchangeWsArchive2AnywhereRetry
        private string crg; // ExchangeWsArchive2AnywhereUri
        private string crh; // ExchangeWsArchive2AnywhereApiKey
        private StubArchiveType cri; // ExchangeWsArchive2AnywhereType
        private PrimaryContactType crj; // ExchangeWsPrimaryContactType
        private bool crk; // ExcludeGroupGALContactAliases
        private bool crl; // PstAutoGenMissingMessageIds
        private bool crm; // PstAllowDuplicateMessages
        private bool crn; // PstAllowDrafts
        private List<string> cro; // PstExcludedItemTypes
        private string crp; // PstEncoding
        private bool crq; // TraceScalixFolderRequests
        private bool crr; // ReplaceDomainAddresses
        private bool crs; // GoogleDelegates
        private bool crt; // GoogleSignatures
        private bool cru; // ExchangeWsDelegates
        private bool crv; // ExchangeWsSignatures
        private bool crw; // ExchangeWsOutOfOffice
        private string csl; // MigratingUserEmailAddresses
        private StandardTimeZone csw; // Exchange2007WsTimeZone
        private bool cwl; // GoogleApointmentAttachmentSharing
        private bool cwm; // DocumentsStripAllWhenOversized
        private bool cwn; // DocumentsUserListLockUsers
        private bool cwo; // GoogleSpacesInitializeImportModeMigration
        private bool cwp; // GoogleSpacesFinalizeImportModeMigration
        private GoogleSharedDriveFolderPermissionsModel cwr; // TeamDriveFolderPermissions
        private List<string> cws; // TeamDriveDefaultOrganizers
        private GoogleSharedDriveDomainMigrationOperation cwt; // TeamDriveDomainMigrationOperation
        private bool cwu; // NotifySharingLinkMembers
        private bool cwv; // RemoveTeamDriveDefaultOrganizers
        private bool cww; // RePatchSharedDrivePermissions
        private bool cwx; // MigrateTeamDriveMembers
        private bool cwy; // MigrateExternalSharedDriveMembers
        private int cwz; // ItemExportDelay
        private bool cxa; // SendMigrationData
        private bool cxb; // ZimbraExportAllGroupMembers
        private bool cxc; // ZimbraIncomingMailFolders
        private bool cxd; // ZimbraIncomingContactFolders
        private bool cxe; // ZimbraIncomingAppointmentFolders
        private bool cxf; // ZimbraIncomingTaskFolders
        private bool cxg; // ZimbraCategories
        private int cxh; // ZimbraUnavailableWait
        private bool cxi; // ZimbraDirectMailboxConnection
        private bool cxj; // ZimbraAllowDuplicateMessages
        private bool cxk; // ZimbraUseSoapDate
        private DatabasePlatform cxl; // MigrationHistoryLocation
        private int cxm; // MigrationHistoryInterval
        private int cxn; // MigrationPerformanceStatsInterval
        private List<NameValueStringPair> cxp; // ExcludeEmailHeaderRegex
        private bool cxr; // Sanitize
        private bool cxs; // Loaded
        private string cxt; // ApplicationName
        private Guid cxu; // CustomerId
        private string cxv; // GoogleExportHttpScheme
        private bool cxw; // MultiServerMigration
        private MigrationType cxx; // MigrationType
        private bool cxy; // SlaveSide
        private string cxz; // OriginalConfigLocation
        private FolderContext cyb; // StorageContext
    }
}
