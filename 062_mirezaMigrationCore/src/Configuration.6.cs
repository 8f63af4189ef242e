using System.Collections.Generic;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Core;

public partial class Configuration
{
    #region Box
    [BoxExportSetting]
    [ReportingLayout("Retry Count", "Source Platform Server Settings", 73)]
    public int BoxRetryCountExport { get => chk; set => chk = value; }

    [BoxExportSetting]
    [ReportingLayout("Timeout", "Source Platform Server Settings", 71)]
    public int BoxTimeoutExport { get => chl; set => chl = value; }

    [BoxExportSetting]
    [ReportingLayout("Redirect Uri", "Source Platform Server Settings", 68)]
    public string BoxRedirectUriExport { get => chm; set => chm = value; }

    [BoxExportSetting]
    [ReportingLayout("Authorisation Code", "Source Platform Server Settings", 69)]
    public string BoxAuthorisationCodeExport { get => chn; set => chn = value; }

    [BoxExportSetting(Sanitize = true)]
    [ReportingLayout("Test User Name", "Source Platform Server Settings", 70)]
    public string BoxTestUserNameExport { get => cho; set => cho = value; }

    /// <summary>
    /// The third ReportingLayout argument is a float position. 73.1f and 73.2f lie between 73 and
    /// 74, which puts the JWT entries after Retry Count. Fractional values let an entry be placed
    /// between existing ones without renumbering them.
    /// </summary>
    [BoxExportSetting]
    [ReportingLayout("Use JWT OAUTH", "Source Platform Server Settings", 73.2f)]
    public bool UseJWTAuthentication { get => chp; set => chp = value; }

    /// <summary>
    /// PersistedFile marks this value as a file path rather than inline content, so keep the
    /// attribute if the property is renamed or moved.
    /// </summary>
    [BoxExportSetting]
    [ReportingLayout("JWT Configuration File", "Source Platform Server Settings", 73.1f)]
	[PersistedFile]
    public string JWTConfigurationFile { get => chq; set => chq = value; }

    #endregion

    #region Sharepoint OnPremise

    [SharePointOnPremiseExportSetting(Sanitize = true)]
    [ReportingLayout("Admin Name", "Source Platform Server Settings", 1)]
    public string SharePointOnPremiseAdminNameExport { get => _sharePointOnPremiseUserNameExport; set => _sharePointOnPremiseUserNameExport = value; }

    /// <summary>
    /// Carries Encrypt and Sanitize but no ReportingLayout, unlike the neighbouring Admin Name.
    /// Keep both flags on any credential property added beside it.
    /// </summary>
    [SharePointOnPremiseExportSetting(Encrypt = true, Sanitize = true)]
    public string SharePointOnPremiseAdminPasswordExport { get => _sharePointOnPremisePasswordExport; set => _sharePointOnPremisePasswordExport = value; }

    [SharePointOnPremiseExportSetting]
    [ReportingLayout("Domain Name", "Source Platform Server Settings", 3)]
    public string SharePointOnPremiseDomainNameExport { get => _sharePointOnPremiseDomainNameExport; set => _sharePointOnPremiseDomainNameExport = value; }

    [SharePointOnPremiseExportSetting(Sanitize = true)]
    [ReportingLayout("Central Administration Url", "Source Platform Server Settings", 3)]
    public string SharePointOnPremiseCentralAdministrationUrlExport { get => chu; set => chu = value; }

    [SharePointOnPremiseExportSetting(Sanitize = true)]
    [ReportingLayout("Test Username", "Source Platform Server Settings", 4)]
    public string SharePointOnPremiseTestUserNameExport { get => chv; set => chv = value; }

    [SharePointOnPremiseExportSetting(Sanitize = true)]
    [ReportingLayout("Test Team Site", "Source Platform Server Settings", 5)]
    public string SharePointOnPremiseTestTeamSiteExport { get => chw; set => chw = value; }

    [SharePointOnPremiseExportSetting(Sanitize = true)]
    [ReportingLayout("My Sites Url", "Source Platform Server Settings", 6)]
    public string SharePointOnPremiseMySiteUrlExport { get => chx; set => chx = value; }

    [MigrationReadiness("Settings_SharePointOnPremiseRetryCountExport", "Settings_Prefix_Transfer")]
    [SharePointOnPremiseExportSetting]
    [ReportingLayout("Retry Count", "Source Platform Server Settings", 7)]
    public int SharePointOnPremiseRetryCountExport { get => chy; set => chy = value; }

    [MigrationReadiness("Settings_SharePointOnPremiseTimeoutExport", "Settings_Prefix_Transfer")]
    [SharePointOnPremiseExportSetting]
    [ReportingLayout("Timeout", "Source Platform Server Settings", 8)]
    public int SharePointOnPremiseTimeoutExport { get => _sharePointOnPremiseTimeoutExport; set => _sharePointOnPremiseTimeoutExport = value; }

    [SharePointOnPremiseExportSetting(Sanitize = true)]
    [ReportingLayout("Team Sites Url", "Source Platform Server Settings", 10)]
    public string SharePointOnPremiseTeamSiteUrlExport { get => cia; set => cia = value; }

    [MigrationReadiness("Settings_SharePointOnPremiseBatchSizeExport", "Settings_Prefix_Document")]
    [SharePointOnPremiseExportSetting]
    [ReportingLayout("Batch Size", "Source Platform Migration Settings", 11)]
    public int SharePointOnPremiseBatchSizeExport { get => cib; set => cib = value; }

    [MigrationReadiness("Settings_SharePointOnPremiseDocumentSharingType", "Settings_Prefix_Document")]
    [SharePointOnPremiseExportSetting]
    [ReportingLayout("Sharing", "Source Platform Migration Settings", 12)]
    public DocumentEmailSharingType SharePointOnPremiseDocumentSharingType { get => cic; set => cic = value; }

    /// <summary>
    /// The only member of this region with no attributes at all, so none of the export-setting,
    /// readiness or reporting metadata applies to it.
    /// </summary>
    public bool SharePointOnPremiseIncludeSubSiteCollections { get => cid; set => cid = value; }

    /// <summary>
    /// A list-typed setting. The readiness key and report label are attached the same way as for
    /// the scalar settings above.
    /// </summary>
    [MigrationReadiness("Settings_SharePointOnPremiseDocumentLibraryBaseTemplateExport", "Settings_Prefix_Document")]
    [SharePointOnPremiseExportSetting]
    [ReportingLayout("Document BaseTemplate IDs", "Document Options", 136)]
    public List<string> SharePointOnPremiseDocumentLibraryBaseTemplateExport { get => cie; set => cie = value; }

    #endregion


    #region Office 365 / Google

    /// <summary>
    /// Has no attributes, unlike the other Vault settings that follow, so it carries neither
    /// GoogleVaultSetting nor a report label.
    /// </summary>
    public GoogleVaultExportPartitionSizes GoogleVaultExportPartitionSize { get => _googleVaultPartitionSize; set => _googleVaultPartitionSize = value; }
    public GoogleVaultExportDataScopeTypes GoogleVaultExportDataScope { get => _googleVaultDataScope; set => _googleVaultDataScope = value; }

    [MigrationReadiness("Settings_GoogleVaultExportPollingInterval", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Polling Interval", "Source Platform Migration Settings", 67)]
    public int GoogleVaultExportPollingInterval { get => _googleVaultPollingInterval; set => _googleVaultPollingInterval = value; }

    [MigrationReadiness("Settings_GoogleVaultExportMailSearchTerm", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Search Term", "Source Platform Migration Settings", 68)]
    public string GoogleVaultExportMailSearchTerm { get => cii; set => cii = value; }

    /// <summary>
    /// Positions 68.2f and 68.3f place the chat and drive search terms after the mail search term
    /// (68) and before Concurrent Export Limit (68.5f).
    /// </summary>
    [MigrationReadiness("Settings_GoogleVaultExportChatSearchTerm", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Chat Search Term", "Source Platform Migration Settings", 68.2f)]
    public string GoogleVaultExportChatSearchTerm { get => cij; set => cij = value; }

    [MigrationReadiness("Settings_GoogleVaultExportDriveSearchTerm", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Drive Search Term", "Source Platform Migration Settings", 68.3f)]
    public string GoogleVaultExportDriveSearchTerm { get => cik; set => cik = value; }

    [MigrationReadiness("Settings_GoogleVaultExportConcurrentExportLimit", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Concurrent Export Limit", "Source Platform Migration Settings", 68.5f)]
    public int GoogleVaultExportConcurrentExportLimit { get => _googleVaultConcurrentExports; set => _googleVaultConcurrentExports = value; }

    /// <summary>
    /// Tagged GoogleVaultSetting but given no readiness key or report label.
    /// </summary>
    [GoogleVaultSetting]
    public GoogleVaultSemaphoreDatastoreMethod GoogleVaultSemaphoreDatastoreMethod { get => _googleVaultSemaphoreDatastoreMethod; set => _googleVaultSemaphoreDatastoreMethod = value; }

    [MigrationReadiness("Settings_GoogleVaultExportConcurrentDownloadLimit", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Concurrent Download Limit", "Source Platform Migration Settings", 69)]
    public int GoogleVaultExportConcurrentDownloadLimit { get => cin; set => cin = value; }

    [MigrationReadiness("Settings_GoogleVaultExportTimeZone", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Search TimeZone", "Source Platform Migration Settings", 70)]
    public string GoogleVaultExportTimeZone { get => cio; set => cio = value; }

    [MigrationReadiness("Settings_GoogleVaultExportPreserveMattersOnCompletion", "Settings_Prefix_Vault")]
    [GoogleVaultSetting]
    [ReportingLayout("Preserve Matters On Completion", "Source Platform Migration Settings", 71)]
    public bool GoogleVaultExportPreserveMattersOnCompletion { get => cip; set => cip = value; }

    /// <summary>
    /// The archive settings carry GlobalSetting plus GoogleVaultArchive rather than
    /// GoogleVaultSetting, so they are grouped separately from the Vault export options above.
    /// </summary>
    [MigrationReadiness("Settings_GoogleVaultArchiveLabel", "Settings_Prefix_Mail_Archive")]
    [GlobalSetting]
    [GoogleVaultArchive]
    [ReportingLayout("Archive Label", "Source Platform Migration Settings", 190)]
    public string GoogleVaultArchiveLabel { get => ciq; set => ciq = value; }

    [MigrationReadiness("Settings_GoogleVaultArchiveDestinationFolderType", "Settings_Prefix_Mail_Archive")]
    [GlobalSetting]
    [GoogleVaultArchive]
    [ReportingLayout("Archive Labelling", "Source Platform Migration Settings", 188)]
    public GoogleVaultArchiveDestinationFolderType GoogleVaultArchiveDestinationFolderType { get => _googleVaultArchiveDestinationFolderType; set => _googleVaultArchiveDestinationFolderType = value; }

    [MigrationReadiness("Settings_GoogleVaultArchiveAutoMessageIds", "Settings_Prefix_Email")]
    [GlobalSetting]
    [GoogleVaultArchive]
    [ReportingLayout("Auto Generate Missing Message Ids", "Source Platform Migration Settings", 191)]
    public bool GoogleVaultArchiveAutoMessageIds { get => cis; set => cis = value; }

    /// <summary>
    /// Tagged FileSystem rather than GoogleVaultArchive, although the name and readiness key refer
    /// to the Vault archive.
    /// </summary>
    [MigrationReadiness("Settings_GoogleVaultArchiveSpecialFolderNames", "Settings_Prefix_Email")]
    [GlobalSetting]
    [FileSystem]
    [ReportingLayout("Google Vault Special Folder Names", "Source Platform Migration Settings", 538)]
    public List<string> GoogleVaultArchiveSpecialFolderNames { get => cit; set => cit = value; }

    [GoogleVaultSetting]
    [ReportingLayout("Migrate Spam", "Source Platform Migration Settings", 72)]
    public bool GoogleVaultMigrateSpam { get => ciu; set => ciu = value; }

    #endregion

    #region Teams

    /// <summary>
    /// The MigrationReadiness strings are literal keys, separate from the property name. Renaming
    /// the property leaves the key unchanged, and changing the key string changes what is looked
    /// up.
    /// </summary>
    [MigrationReadiness("Settings_ExportChannelMessageType", "Settings_Prefix_Office_Groups")]
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Export Channel Message Type", "Source Platform Migration Settings", 190)]
    public ExportChatMessage ExportChannelMessageType { get => _exportChatMessage; set => _exportChatMessage = value; }

    [MigrationReadiness("Settings_CreateOffice365Group", "Settings_Prefix_Office_Groups")]
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Create Office365 Group", "Source Platform Migration Settings", 190)]
    public bool CreateOffice365Group { get => ciw; set => ciw = value; }

    /// <summary>
    /// Tagged ExchangeWsSetting and reported under the destination section, while the rest of this
    /// region is GlobalSetting plus Office365Group under the source or general sections.
    /// </summary>
    [MigrationReadiness("Settings_Office365GroupTimeoutCheck", "Settings_Prefix_Office_Groups")]
    [ExchangeWsSetting]
    [ReportingLayout("Provision O365 Groups Timeout Check", "Destination Platform Migration Settings", 226)]
    public int Office365GroupTimeoutCheck { get => cix; set => cix = value; }

    /// <summary>
    /// The three direct-migration flags report under General Settings, not under a platform
    /// section.
    /// </summary>
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Migrate Teams to Teams", "General Settings", 190)]
    public bool TeamsDirectMigration { get => ciy; set => ciy = value; }

    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Finalize Teams migration", "General Settings", 190)]
    public bool FinalizeTeamsDirectMigration { get => ciz; set => ciz = value; }

    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Rehydrate Teams Private Chats", "General Settings", 190)]
    public bool RehydrateTeamsPrivateChats { get => cja; set => cja = value; }

    [MigrationReadiness("Settings_ExportTeamsPlanner", "Settings_Prefix_Office_Groups")]
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Export Teams Planner", "Source Platform Migration Settings", 190)]
    public bool ExportTeamsPlanner { get => cjb; set => cjb = value; }

    [MigrationReadiness("Settings_ExportTeamsChannelTabs", "Settings_Prefix_Office_Groups")]
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Export Team Channel Tabs", "Source Platform Migration Settings", 190)]
    public bool ExportTeamChannelTabs { get => cjc; set => cjc = value; }

    [MigrationReadiness("Settings_ExportMailboxRules", "Settings_Prefix_Office_Groups")]
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Export Mail Box Rules", "Source Platform Migration Settings", 190)]
    public bool ExportMailboxRules { get => cjd; set => cjd = value; }

    [MigrationReadiness("Settings_TeamsApiLicensingModel", "Settings_Prefix_Office_Groups")]
    [GlobalSetting]
    [Office365Group]
    [ReportingLayout("Teams API Licensing Model", "Source Platform Migration Settings", 190)]
    public TeamsApiLicensingModelType TeamsApiLicensingModel { get => cje; set => cje = value; }

    #endregion

    #region Settings

    /// <summary>
    /// Picks the compression flag of whichever cloud storage platform bzg names as the destination.
    /// Each platform keeps its own flag, so setting one has no effect while another platform is
    /// selected. For example, with bzg set to GoogleCloudStorage, a true
    /// AzureStorageCompressObjectsImport still yields false here unless
    /// GoogleCloudStorageCompressObjectsImport is also true. Any other import platform always
    /// yields false, so a new storage platform needs its own arm here before its flag takes effect.
    /// </summary>
    public bool CloudStorageCompressItems => MigrationPlatformImport switch
    {
        MigrationPlatformImport.AzureStorage => AzureStorageCompressObjectsImport,
        MigrationPlatformImport.GoogleCloudStorage => GoogleCloudStorageCompressObjectsImport,
        MigrationPlatformImport.AmazonStorage => AmazonStorageCompressObjectsImport,
        _ => false
    };

    #endregion

    #region Destination Platform|Google

    /// <summary>
    /// In this file, properties ending in Import report under the Destination Platform sections and
    /// those ending in Export under the Source Platform sections. The Azure import and export
    /// settings reuse positions 86 to 88 within their own sections.
    /// </summary>
    [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
    [AzureStorageSettings]
    public string AzureStorageDomainNameImport { get => _azureStorageDomainNameImport; set => _azureStorageDomainNameImport = value; }

    [ReportingLayout("Account Name", "Destination Platform Server Settings", 87)]
    [AzureStorageSettings]
    public string AzureStorageAccountNameImport { get => _azureStorageAccountNameImport; set => _azureStorageAccountNameImport = value; }

    /// <summary>
    /// An account key. It is marked Encrypt and Sanitize and has no report label, the same as the
    /// other secrets below.
    /// </summary>
    [AzureStorageSettings(Encrypt = true, Sanitize = true)]
    public string AzureStorageAccountKeyImport { get => _azureStorageAccountKeyImport; set => _azureStorageAccountKeyImport = value; }

    [ReportingLayout("Container Name", "Destination Platform Server Settings", 88)]
    [AzureStorageSettings]
    public string AzureStorageContainerNameImport { get => _azureStorageContainerNameImport; set => _azureStorageContainerNameImport = value; }

    /// <summary>
    /// Declared as long rather than int, so sizes above int.MaxValue (2147483647) can be held.
    /// </summary>
    [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
    [AzureStorageSettings]
    public long AzureStorageMaxFileSizeImport { get => _azureStorageMaximumSizeImport; set => _azureStorageMaximumSizeImport = value; }

    [AzureStorageSettings]
    public bool AzureStorageUseObjectCachingImport { get => cjk; set => cjk = value; }

    [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
    [AzureStorageSettings]
    public bool AzureStorageCompressObjectsImport { get => cjl; set => cjl = value; }

    /// <summary>
    /// Has no Encrypt or Sanitize flag, unlike the client id and secret that go with it.
    /// </summary>
    [AzureStorageSettings]
    public string AzureStorageEncryptionKeyUrlImport { get => cjm; set => cjm = value; }

    [AzureStorageSettings(Encrypt = true, Sanitize = true)]
    public string AzureStorageEncryptionClientIdImport { get => cjn; set => cjn = value; }

    [AzureStorageSettings(Encrypt = true, Sanitize = true)]
    public string AzureStorageEncryptionClientSecretImport { get => cjo; set => cjo = value; }

    /// <summary>
    /// Marked both PersistedFile and Sanitize, so the value is handled as a file path and is also
    /// subject to sanitizing.
    /// </summary>
    [ReportingLayout("Encryption Key File Path", "Destination Platform Migration Settings", 92)]
    [AzureStorageSettings(Sanitize = true)]
	[PersistedFile]
    public string AzureCloudStorageEncryptionKeyPathImport { get => cjp; set => cjp = value; }

    #endregion

    #region Source Platform|Google

    [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
    [AzureStorageSettings]
    public string AzureStorageDomainNameExport { get => _azureStorageDomainNameExport; set => _azureStorageDomainNameExport = value; }

    [ReportingLayout("Account Name", "Source Platform Server Settings", 87)]
    [AzureStorageSettings]
    public string AzureStorageAccountNameExport { get => _azureStorageAccountNameExport; set => _azureStorageAccountNameExport = value; }

    [AzureStorageSettings(Encrypt = true, Sanitize = true)]
    public string AzureStorageAccountKeyExport { get => _azureStorageAccountKeyExport; set => _azureStorageAccountKeyExport = value; }

    [ReportingLayout("Container Name", "Source Platform Server Settings", 88)]
    [AzureStorageSettings]
    public string AzureStorageContainerNameExport { get => _azureStorageContainerNameExport; set => _azureStorageContainerNameExport = value; }

    /// <summary>
    /// Export-only setting. The import side has Max File Size at position 89 instead.
    /// </summary>
    [ReportingLayout("List Objects Page Size", "Source Platform Server Settings", 89)]
    [AzureStorageSettings]
    public int AzureStorageExportPageSize { get => _azureStoragePageSize; set => _azureStoragePageSize = value; }

    [AzureStorageSettings]
    public string AzureStorageEncryptionKeyUrlExport { get => cjv; set => cjv = value; }

    [AzureStorageSettings(Encrypt = true, Sanitize = true)]
    public string AzureStorageEncryptionClientIdExport { get => cjw; set => cjw = value; }

    [AzureStorageSettings(Encrypt = true, Sanitize = true)]
    public string AzureStorageEncryptionClientSecretExport { get => cjx; set => cjx = value; }

    /// <summary>
    /// The source-side counterpart of the encryption key path. It is named for decryption and
    /// reported in the server settings section rather than the migration settings section.
    /// </summary>
    [ReportingLayout("Decryption Key File Path", "Source Platform Server Settings", 90)]
    [AzureStorageSettings(Sanitize = true)]
	[PersistedFile]
    public string AzureCloudStorageDecryptionKeyPathExport { get => cjy; set => cjy = value; }

    /// <summary>
    /// Google Cloud Storage settings are declared only for the import side in this file.
    /// </summary>
    [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
    [GoogleCloudStorageSettings]
    public string GoogleCloudStorageDomainNameImport { get => _googleCloudStorageDomainNameImport; set => _googleCloudStorageDomainNameImport = value; }

    [ReportingLayout("Service Account Email Address", "Destination Platform Server Settings", 88)]
    [GoogleCloudStorageSettings]
    public string GoogleCloudStorageServiceAccountEmailImport { get => _googleCloudStorageServiceAccountImport; set => _googleCloudStorageServiceAccountImport = value; }

    /// <summary>
    /// Private key path and JSON key path are separate persisted-file settings. Both report at
    /// position 88, as does the service account email.
    /// </summary>
    [ReportingLayout("Private Key Path", "Destination Platform Server Settings", 88)]
    [GoogleCloudStorageSettings(Sanitize = true)]
	[PersistedFile]
    public string GoogleCloudStoragePrivateKeyPathImport { get => ckb; set => ckb = value; }

    [ReportingLayout("JSON Key Path", "Destination Platform Server Settings", 88)]
    [GoogleCloudStorageSettings(Sanitize = true)]
	[PersistedFile]
    public string GoogleCloudStorageJsonKeyPathImport { get => ckc; set => ckc = value; }

    [ReportingLayout("Google Authentication Method", "Source Platform Server Settings", 88)]
    [GoogleCloudStorageSettings]
    public GoogleAuthenticationMethod GoogleCloudStorageAuthenticationMethodImport { get => ckd; set => ckd = value; }

    #endregion
}
