/*
 * Declares an abstract base class of nullable settings for Exchange web services, SharePoint and
 * OneDrive, Microsoft Graph and Office 365 group imports, with no logic of its own. Each property
 * carries declarative metadata: a Localization pair of name and description keys, a
 * SettingsSection key that groups it, and, on all but one, a ConfigurationMap string naming its
 * configuration key. Some properties also carry DataAnnotations Range or RegularExpression rules,
 * which give their valid values. Because every property is nullable, a setting that was never
 * given stays null rather than taking a default such as 0 or false.
 */
using System.ComponentModel.DataAnnotations;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Being abstract, this class is only reached through derived types, which inherit every property
/// together with its attributes. None of the Range or RegularExpression rules below reject null,
/// because the DataAnnotations validators report null as valid. A RegularExpression rule also
/// passes an empty string. Leaving a setting unset therefore never fails validation here.
/// </summary>
public abstract class BaseOfficeExchangeAdvancedImport
{
    /// <summary>
    /// The property name and its ConfigurationMap key differ here ("ExchangeWs" prefix). Most
    /// properties below follow the same pattern, so search by the map string, not the property
    /// name, when tracing a key. No Range rule applies, so negative sizes are not rejected here.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_MaxMessageSize_Name, LanguageKeys.Configuration_Import_OfficeExchange_MaxMessageSize_Desc)]
    [SettingsSection(SettingsSectionKeys.EmailOptions)]
    [ConfigurationMap("ExchangeWsMaxMessageSize")]
    public int? MaxMessageSize { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_TrimOversizedHeaders_Name, LanguageKeys.Configuration_Import_OfficeExchange_TrimOversizedHeaders_Desc)]
    [SettingsSection(SettingsSectionKeys.EmailOptions)]
    [ConfigurationMap("ExchangeWsTrimOversizedHeaders")]
    public bool? TrimOversizedHeaders { get; set; }

    /// <summary>
    /// This property is typed by the StandardTimeZone enum, while the 2010 variant below is a free
    /// string with no pattern. Only enum members can be bound here, but any text passes attribute
    /// validation for the 2010 setting. Both share the CalendarTimezone section.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_Exchange2007WsTimeZone_Name, LanguageKeys.Configuration_Import_OfficeExchange_Exchange2007WsTimeZone_Desc)]
    [SettingsSection(SettingsSectionKeys.CalendarTimezone)]
    [ConfigurationMap("Exchange2007WsTimeZone")]
    public StandardTimeZone? Exchange2007WsTimeZone { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_Exchange2010WsTimeZone_Name, LanguageKeys.Configuration_Import_OfficeExchange_Exchange2010WsTimeZone_Desc)]
    [SettingsSection(SettingsSectionKeys.CalendarTimezone)]
    [ConfigurationMap("Exchange2010WsTimeZone")]
    public string? Exchange2010WsTimeZone { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_StripReceivedHeaders_Name, LanguageKeys.Configuration_Import_OfficeExchange_StripReceivedHeaders_Desc)]
    [SettingsSection(SettingsSectionKeys.EmailOptions)]
    [ConfigurationMap("ExchangeWsStripReceivedHeaders")]
    public bool? StripReceivedHeaders { get; set; }

    /// <summary>
    /// This is an enum-typed choice, so only members of RecoverableItemsDestination can be set.
    /// Null means no choice was made.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Name, LanguageKeys.Configuration_Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Desc)]
    [SettingsSection(SettingsSectionKeys.EmailOptions)]
    [ConfigurationMap("ExchangeWsRecoverableItemsDestination")]
    public RecoverableItemsDestination? ExchangeWsRecoverableItemsDestination { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_NestPublic_Name, LanguageKeys.Configuration_Import_OfficeExchange_NestPublic_Desc)]
    [SettingsSection(SettingsSectionKeys.PublicFolderOptions)]
    [ConfigurationMap("ExchangeWsNestPublic")]
    public bool? NestPublic { get; set; }

    /// <summary>
    /// The pattern needs at least one character and forbids each of &amp; + / ; : &gt; &lt; ( )
    /// anywhere. For example, "Migrated Public" matches. "Sales/Archive" and "R&amp;D" fail. An
    /// empty string still passes because the validator skips empty values.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_NestedPublicName_Name, LanguageKeys.Configuration_Import_OfficeExchange_NestedPublicName_Desc)]
    [RegularExpression(@"^[^&+\/;:><()]+$")]
    [SettingsSection(SettingsSectionKeys.PublicFolderOptions)]
    [ConfigurationMap("ExchangeWsNestedPublicName")]
    public string? NestedPublicName { get; set; }

    /// <summary>
    /// Range(0, int.MaxValue) only rules out negatives. With 0 the property is set, not null, so it
    /// is distinct from "unset". The same bounds appear on the timeout and other count settings
    /// below.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_RetryCount_Name, LanguageKeys.Configuration_Export_OfficeExchange_RetryCount_Desc)]
    [Range(0, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.TransferSettings)]
    [ConfigurationMap("ExchangeWsRetryCount")]
    public int? RetryCount { get; set; }

    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_Timeout_Name, LanguageKeys.Configuration_Export_OfficeExchange_Timeout_Desc)]
    [Range(0, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.TransferSettings)]
    [ConfigurationMap("ExchangeWsTimeout")]
    public int? Timeout { get; set; }

    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_AnchorMailbox_Name, LanguageKeys.Configuration_Export_OfficeExchange_AnchorMailbox_Desc)]
    [SettingsSection(SettingsSectionKeys.TransferSettings)]
    [ConfigurationMap("ExchangeWsAnchorMailbox")]
    public bool? AnchorMailbox { get; set; }

    /// <summary>
    /// Unlike its neighbours, this property has no ConfigurationMap attribute. Any code that
    /// matches properties to configuration keys by that attribute will not find it, so add one if
    /// it must be mapped like the rest.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_UseChunkedWebRequests_Name, LanguageKeys.Configuration_Import_OfficeExchange_UseChunkedWebRequests_Desc)]
    [SettingsSection(SettingsSectionKeys.EmailOptions)]
    public bool? UseChunkedWebRequests { get; set; }

    /// <summary>
    /// This value is a long, but the Range bounds are given as int, so the declared ceiling is
    /// int.MaxValue (2147483647), not long.MaxValue.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Export_MaxWaitTimeExport_Name, LanguageKeys.Configuration_Export_MaxWaitTimeExport_Desc)]
    [Range(0, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.TransferSettings)]
    [ConfigurationMap("ExchangeWsMaxWaitTime")]
    public long? ExchangeWsMaxWaitTime { get; set; }

    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_DirectEwsUrl_Name, LanguageKeys.Configuration_Export_OfficeExchange_DirectEwsUrl_Desc)]
    [RegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("ExchangeWsDirectEWSUrl")]
    public string? DirectEwsUrl { get; set; }

    /// <summary>
    /// This field and the three after it are AccountDetails settings, as are the Graph secret and
    /// certificate fields further down. The two enums limit AuthenticationMethod and
    /// CredentialMethod to their members. Nothing here links them to UseLoggedInCredentials, so
    /// combinations are not checked by attributes.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_AuthenticationMethod_Name, LanguageKeys.Configuration_Export_OfficeExchange_AuthenticationMethod_Desc)]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("ExchangeWsAuthenticationMethod")]
    public ExchangeWSAuthenticationMethod? AuthenticationMethod { get; set; }

    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_UseLoggedInCredentials_Name, LanguageKeys.Configuration_Export_OfficeExchange_UseLoggedInCredentials_Desc)]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("ExchangeWsUseLoggedInCredentials")]
    public bool? UseLoggedInCredentials { get; set; }

    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_CredentialMethod_Name, LanguageKeys.Configuration_Export_OfficeExchange_CredentialMethod_Desc)]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("ExchangeWsCredentialMethod")]
    public ExchangeCredentialMethod? CredentialMethod { get; set; }

    /// <summary>
    /// This uses the same URL pattern as DirectEwsUrl, so the same examples apply. The team site
    /// and my-sites URL properties further down carry no pattern at all and accept any string.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointAdminUrl_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointAdminUrl_Desc)]
    [RegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointAdminUrl")]
    public string? SharePointAdminUrl { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_Cloud_Deployment_Name, LanguageKeys.Configuration_Import_OfficeExchange_Cloud_Deployment_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("AzureEnvironment")]
    public AzureEnvironment? AzureEnvironment { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointRetryCount_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointRetryCount_Desc)]
    [Range(0, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointRetryCount")]
    public int? SharePointRetryCount { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointTimeout_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointTimeout_Desc)]
    [Range(0, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointTimeout")]
    public int? SharePointTimeout { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointProvisionOneDriveSite_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointProvisionOneDriveSite_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointProvisionOneDriveSite")]
    public bool? SharePointProvisionOneDriveSite { get; set; }

    /// <summary>
    /// This is a timeout check with the usual non-negative Range. Its unit is not stated by any
    /// attribute here.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Desc)]
    [Range(0, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointProvisionSitesTimeoutCheck")]
    public int? SharePointProvisionSitesTimeoutCheck { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointTruncateFolder_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointTruncateFolder_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointTruncateFolder")]
    public bool? SharePointTruncateFolder { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointPreserveFileDates_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointPreserveFileDates_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointPreserveFileCreatedModifiedDates")]
    public bool? SharePointPreserveFileCreatedModifiedDates { get; set; }

    /// <summary>
    /// The range is inclusive, so 1 and 999 are both valid and 0 or 1000 fail. Null skips the
    /// check, which leaves the page size to whatever consumer reads it.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Export_Microsoft_Graph_Page_Size_Name, LanguageKeys.Configuration_Export_Microsoft_Graph_Page_Size_Desc)]
    [Range(1, 999)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("MicrosoftGraphPageSize")]
    public int? MicrosoftGraphPageSize { get; set; }

    /// <summary>
    /// The minimum is 180000, far above the other non-negative ranges. A value such as 60000 fails
    /// validation, while 180000 itself passes.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_Office_365_Group_Timeout_Check_Name, LanguageKeys.Configuration_Import_Office_365_Group_Timeout_Check_Desc)]
    [Range(180000, int.MaxValue)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("Office365GroupTimeoutCheck")]
    public int? Office365GroupTimeoutCheck { get; set; }

    /// <summary>
    /// The map key ties this to SharePoint Online Migration API storage, although the property name
    /// is just AccountName. AccountKey below pairs with it the same way. Both sit in the
    /// OneDriveBusinessSharePoint section, beside the SharePointOnlineMigrationApi switch and its
    /// storage enum.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Settings_Azure_Storage_Account_Name, LanguageKeys.Configuration_Settings_Azure_Storage_Account_Name_Description)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointOnlineMigrationApiStorageAccountName")]
    public string? AccountName { get; set; }

    [Localization(LanguageKeys.Configuration_Settings_Azure_Storage_Account_Key, LanguageKeys.Configuration_Settings_Azure_Storage_Account_Key_Description)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointOnlineMigrationApiStorageAccountKey")]
    public string? AccountKey { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointOnlineMigrationApi_Title, LanguageKeys.Configuration_Import_OfficeExchange_SharePointOnlineMigrationApi_Description)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointOnlineMigrationApi")]
    public bool? SharePointOnlineMigrationApi { get; set; }

    /// <summary>
    /// This enum picks the storage option for the migration API. The retry backoff and retry count
    /// after it have no Range rule, so negative numbers pass attribute validation.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Title, LanguageKeys.Configuration_Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Description)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointOnlineMigrationApiStorage")]
    public SharePointMigrationApiStorage? SharePointOnlineMigrationApiStorage { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Title, LanguageKeys.Configuration_Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Description)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointOnlineMigrationApiStorageRetryBackoffSeconds")]
    public int? MigrationApiStorageRetryBackoffSeconds { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_MigrationApiStorageRetryCount_Title, LanguageKeys.Configuration_Import_OfficeExchange_MigrationApiStorageRetryCount_Description)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointOnlineMigrationApiStorageRetryCount")]
    public int? MigrationApiStorageRetryCount { get; set; }

    /// <summary>
    /// The Localization keys refer to consolidated long paths, while the property and map key say
    /// OrphanedItemsFolder. Use the map key "OrphanedItemsFolder" when matching stored
    /// configuration.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_ConsolidatedLongPaths_Name, LanguageKeys.Configuration_Import_OfficeExchange_ConsolidatedLongPaths_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("OrphanedItemsFolder")]
    public string? OrphanedItemsFolder { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_DocumentMetadata_Name, LanguageKeys.Configuration_Import_OfficeExchange_DocumentMetadata_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointDocumentMetadata")]
    public bool? SharePointDocumentMetadata { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointPatchPermissions_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointPatchPermissions_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointPatchPermissions")]
    public bool? SharePointPatchPermissions { get; set; }
    
    /// <summary>
    /// This setting and Office365GroupDocumentLibraryName both hold document library names, but
    /// under different map keys. They share the Office365Groups section, and neither carries a
    /// pattern.
    /// </summary>
    [Localization(LanguageKeys.Configuration_SharePointDefaultDocumentLibraryName_Name, LanguageKeys.Configuration_SharePointDefaultDocumentLibraryName_Desc)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("SharePointDefaultDocumentLibraryName")]
    public string? SharePointDefaultDocumentLibraryName { get; set; }

    /// <summary>
    /// This is the delegated client id. Unlike MicrosoftGraphClientId below, it has no GUID
    /// pattern, so any string passes here.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Microsoft_Graph_Client_Id_Delegated_Name, LanguageKeys.Configuration_Microsoft_Graph_Client_Id_Delegated_Desc)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("MicrosoftGraphClientIdDelegated")]
    public string? MicrosoftGraphClientIdDelegated { get; set; }

    [Localization(LanguageKeys.Configuration_Office365_Group_Document_Library_Name_Name, LanguageKeys.Configuration_Office365_Group_Document_Library_Name_Desc)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("Office365GroupDocumentLibraryName")]
    public string? Office365GroupDocumentLibraryName { get; set; }
    
    /// <summary>
    /// This enum-typed body type is filed under CalendarAppointments, not CalendarTimezone, so it
    /// shows up apart from the two time zone settings.
    /// </summary>
    [Localization(LanguageKeys.Configuration_OfficeAppointmentBodyType_Name, LanguageKeys.Configuration_OfficeAppointmentBodyType_Desc)]
    [SettingsSection(SettingsSectionKeys.CalendarAppointments)]
    [ConfigurationMap("OfficeAppointmentBodyType")]
    public OfficeAppointmentBodyType? OfficeAppointmentBodyType { get; set; }

    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePoint_Hybrid_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePoint_Hybrid_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointHybrid")]
    public bool? SharePointHybrid { get; set; }
    
    [Localization(LanguageKeys.Configuration_Import_OfficeExchange_SharePointTeamSiteUrl_Name, LanguageKeys.Configuration_Import_OfficeExchange_SharePointTeamSiteUrl_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointTeamSiteUrl")]
    public string? SharePointTeamSiteUrl { get; set; }
    
    [Localization(LanguageKeys.Configuration_Export_OfficeExchange_SharePoint_MySites_Url_Name, LanguageKeys.Configuration_Export_OfficeExchange_SharePoint_MySites_Url_Desc)]
    [SettingsSection(SettingsSectionKeys.OneDriveBusinessSharePoint)]
    [ConfigurationMap("SharePointMySitesUrl")]
    public string? SharePointMySitesUrl { get; set; }

    /// <summary>
    /// The pattern takes five hex groups of 8, 4, 4, 4 and 12 digits joined by hyphens, in either
    /// letter case. An optional "{" may come before and an optional "}" after. Each brace is
    /// optional on its own, so a value with only an opening brace also matches. A value without
    /// hyphens fails.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Microsoft_Graph_Client_Id_Name, LanguageKeys.Configuration_Microsoft_Graph_Client_Id_Desc)]
    [RegularExpression(@"^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$")]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("MicrosoftGraphClientId")]
    public string? MicrosoftGraphClientId { get; set; }

    /// <summary>
    /// This is a plain string with no pattern, grouped under AccountDetails, not Office365Groups
    /// like the client id.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Microsoft_Graph_Client_Secret_Name, LanguageKeys.Configuration_Microsoft_Graph_Client_Secret_Desc)]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("MicrosoftGraphClientSecret")]
    public string? MicrosoftGraphClientSecret { get; set; }

    [Localization(LanguageKeys.Configuration_Office_365_Group_Email_Name, LanguageKeys.Configuration_Office_365_Group_Email_Desc)]
    [RegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("Office365GroupEmail")]
    public string? Office365GroupEmail { get; set; }

    /// <summary>
    /// The Graph timeout and retry count here carry no Range rule, unlike the Exchange and
    /// SharePoint timeout and retry settings, so negative values are not rejected by attributes.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Microsoft_Graph_Timeout_Name, LanguageKeys.Configuration_Microsoft_Graph_Timeout_Desc)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("MicrosoftGraphTimeout")]
    public int? MicrosoftGraphTimeout { get; set; }

    [Localization(LanguageKeys.Configuration_Microsoft_Graph_RetryCount_Name, LanguageKeys.Configuration_Microsoft_Graph_RetryCount_Desc)]
    [SettingsSection(SettingsSectionKeys.Office365Groups)]
    [ConfigurationMap("MicrosoftGraphRetryCount")]
    public int? MicrosoftGraphRetryCount { get; set; }

    /// <summary>
    /// This is the only property with a File attribute. It repeats the map name
    /// "MicrosoftGraphPfxCertificatePath", tags it as SettingsType.MigrationSettings, gives an
    /// API-specific description key and passes true. The path itself has no pattern. The password
    /// below is a separate plain string, so each must be set on its own.
    /// </summary>
    [Localization(LanguageKeys.Configuration_MicrosoftGraphPfxCertificatePath_Name, LanguageKeys.Configuration_MicrosoftGraphPfxCertificatePath_Desc)]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("MicrosoftGraphPfxCertificatePath")]
    [File("MicrosoftGraphPfxCertificatePath", SettingsType.MigrationSettings, LanguageKeys.Configuration_MicrosoftGraphPfxCertificatePath_Desc_API, true)]
    public string? MicrosoftGraphPfxCertificatePath { get; set; }

    [Localization(LanguageKeys.Configuration_MicrosoftGraphPfxCertificatePassword_Name, LanguageKeys.Configuration_MicrosoftGraphPfxCertificatePassword_Desc)]
    [SettingsSection(SettingsSectionKeys.AccountDetails)]
    [ConfigurationMap("MicrosoftGraphPfxCertificatePassword")]
    public string? MicrosoftGraphPfxCertificatePassword { get; set; }

    /// <summary>
    /// This is the only setting in the UserOptions section. As a nullable bool it can be true,
    /// false or unset, which lets a consumer tell an explicit false from no value.
    /// </summary>
    [Localization(LanguageKeys.Configuration_Import_Exchange_CreateUsers_Name, LanguageKeys.Configuration_Import_Exchange_CreateUsers_Desc)]
    [SettingsSection(SettingsSectionKeys.UserOptions)]
    [ConfigurationMap("ExchangeWsCreateUsers")]
    public bool? CreateUsers { get; set; }
}
