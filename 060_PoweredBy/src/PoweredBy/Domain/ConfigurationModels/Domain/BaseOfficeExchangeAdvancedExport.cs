/*
 * Defines the advanced export settings for Exchange web services, SharePoint, Microsoft Graph,
 * Office 365 groups and an archive service, as a property bag with no logic of its own. Each
 * property carries a localized name and description pair, an explicit configuration key, a
 * settings section that groups it with related values, and on some properties a DataAnnotations
 * validation rule. Every property is a reference type or a nullable value type, so an unset value
 * stays distinct from false, zero or an empty list. Assigning a property checks nothing; the regex
 * and range rules apply only when a DataAnnotations validator runs over an instance.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    /// <summary>
    /// Abstract but with no abstract members, so it cannot be created directly and only gives
    /// derived export types this shared set of settings.
    /// </summary>
    public abstract class BaseOfficeExchangeAdvancedExport
    {		
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_DirectEwsUrl_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_DirectEwsUrl_Desc)]
        [RegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [ConfigurationMap("ExchangeWsDirectEWSUrlExport")]
        [SettingsSection("AccountDetails")]
        public string DirectEwsUrl { get; set; }

        /// <summary>
        /// No validation attribute is present, so any value of the enum type is accepted, and null
        /// leaves the setting unset.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_AuthenticationMethod_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_AuthenticationMethod_Desc)]
        [ConfigurationMap("ExchangeWsAuthenticationMethodExport")]
        [SettingsSection("AccountDetails")]
        public ExchangeWSAuthenticationMethod? AuthenticationMethod { get; set; }

        /// <summary>
        /// A three-state flag: null is kept apart from an explicit false.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc)]
        [ConfigurationMap("ExchangeWsUseLoggedInCredentialsExport")]
        [SettingsSection("AccountDetails")]
        public bool? UseLoggedInCredentials { get; set; }

        /// <summary>
        /// Like AuthenticationMethod, this setting has no range or pattern check.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_CredentialMethod_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_CredentialMethod_Desc)]
        [ConfigurationMap("ExchangeWsCredentialMethodExport")]
        [SettingsSection("AccountDetails")]
        public ExchangeCredentialMethod? CredentialMethod { get; set; }

        /// <summary>
        /// RangeAttribute makes 0 the lowest accepted value: -1 fails, while 0 and null both pass
        /// because the attribute skips null.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_RetryCount_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_RetryCount_Desc)]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("ExchangeWsRetryCountExport")]
        [SettingsSection("TransferSettings")]
        public int? RetryCount { get; set; }

        /// <summary>
        /// Uses the same 0 to int.MaxValue bounds as RetryCount. Nothing in this class fixes the
        /// time unit.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_Timeout_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_Timeout_Desc)]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("ExchangeWsTimeoutExport")]
        [SettingsSection("TransferSettings")]
        public int? Timeout { get; set; }

        /// <summary>
        /// The property is a long, but the range bounds are ints, so accepted values stop at
        /// int.MaxValue (2,147,483,647). Its localization keys follow the Export_MaxWaitTimeExport
        /// naming instead of the Export_OfficeExchange_ prefix used by its neighbours.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_MaxWaitTimeExport_Name, Constants.LocalizedStrings.Configuration.Export_MaxWaitTimeExport_Desc)]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("ExchangeWsMaxWaitTimeExport")]
        [SettingsSection("TransferSettings")]
        public long? ExchangeWsMaxWaitTime { get; set; }

        /// <summary>
        /// Grouped under TransferSettings with the retry and timeout values, not under
        /// AccountDetails.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_AnchorMailbox_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_AnchorMailbox_Desc)]
        [ConfigurationMap("ExchangeWsAnchorMailboxExport")]
        [SettingsSection("TransferSettings")]
        public bool? AnchorMailbox { get; set; }

        /// <summary>
        /// Shares the exact URL pattern used on DirectEwsUrl, so a change to one pattern is not
        /// applied to the other automatically.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointAdminUrl_Name, Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointAdminUrl_Desc)]
        [RegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [ConfigurationMap("SharePointAdminUrlExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string SharePointAdminUrl { get; set; }

        /// <summary>
        /// The property has the same name as its enum type, which C# allows. Inside this class, a
        /// member access such as AzureEnvironment.Value can therefore bind to either the type or
        /// the property.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Import_OfficeExchange_Cloud_Deployment_Name, Constants.LocalizedStrings.Configuration.Import_OfficeExchange_Cloud_Deployment_Desc)]
        [ConfigurationMap("AzureEnvironmentExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public AzureEnvironment? AzureEnvironment { get; set; }

        /// <summary>
        /// Has the same 0 to int.MaxValue bounds as the Exchange RetryCount, but is stored under
        /// its own key and section.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointRetryCount_Name, Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointRetryCount_Desc)]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("SharePointRetryCountExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int? SharePointRetryCount { get; set; }

        /// <summary>
        /// The lower bound is 0, negative values fail validation, and null passes.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointTimeout_Name, Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointTimeout_Desc)]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("SharePointTimeoutExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int? SharePointTimeout { get; set; }

        /// <summary>
        /// A nullable flag in the OneDriveBusinessSharePoint section, with no validation attached.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePoint_Hybrid_Name, Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePoint_Hybrid_Desc)]
        [ConfigurationMap("SharePointHybridExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool? SharePointHybrid { get; set; }

        /// <summary>
        /// Unlike SharePointAdminUrl, this property has no pattern attribute, so validation accepts
        /// any string here.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Name, Constants.LocalizedStrings.Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Desc)]
        [ConfigurationMap("SharePointTeamSiteUrlExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string SharePointTeamSiteUrl { get; set; }

        /// <summary>
        /// Also free text; no URL pattern is enforced on this value.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Desc)]
        [ConfigurationMap("SharePointMySitesUrlExport")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string SharePointMySitesUrl { get; set; }

        /// <summary>
        /// The configuration key has no "Export" suffix and matches the property name exactly,
        /// unlike most keys in this class.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_DocumentSharing_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_DocumentSharing_Desc)]
        [ConfigurationMap("SharePointDocumentSharingType")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public DocumentEmailSharingType? SharePointDocumentSharingType { get; set; }

        /// <summary>
        /// Accepts a GUID written as 8-4-4-4-12 hex digits in either case, with optional braces.
        /// For example, "0f8fad5b-d9cb-469f-a165-70867728950e" matches with or without enclosing
        /// braces, while a value with a non-hex letter such as "g" fails.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Microsoft_Graph_Client_Id_Name, Constants.LocalizedStrings.Configuration.Microsoft_Graph_Client_Id_Desc)]
        [RegularExpression(@"^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$")]
        [ConfigurationMap("MicrosoftGraphClientIdExport")]
        [SettingsSection("Office365Groups")]
        public string MicrosoftGraphClientId { get; set; }

        /// <summary>
        /// Sits in the AccountDetails section while the matching client id sits in Office365Groups,
        /// so the two appear in different groups.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Microsoft_Graph_Client_Secret_Name, Constants.LocalizedStrings.Configuration.Microsoft_Graph_Client_Secret_Desc)]
        [ConfigurationMap("MicrosoftGraphClientSecretExport")]
        [SettingsSection("AccountDetails")]
        public string MicrosoftGraphClientSecret { get; set; }

        [Localization(Constants.LocalizedStrings.Configuration.Office_365_Group_Email_Name, Constants.LocalizedStrings.Configuration.Office_365_Group_Email_Desc)]
        [RegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [ConfigurationMap("Office365GroupEmailExport")]
        [SettingsSection("Office365Groups")]
        public string Office365GroupEmail { get; set; }

        /// <summary>
        /// Unlike the SharePoint and Exchange timeouts, this one has no Range attribute, so
        /// negative numbers pass validation.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Microsoft_Graph_Timeout_Name, Constants.LocalizedStrings.Configuration.Microsoft_Graph_Timeout_Desc)]
        [ConfigurationMap("MicrosoftGraphTimeoutExport")]
        [SettingsSection("Office365Groups")]
        public int? MicrosoftGraphTimeout { get; set; }

        /// <summary>
        /// Also lacks a Range attribute, so any int, including a negative one, is accepted.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Microsoft_Graph_RetryCount_Name, Constants.LocalizedStrings.Configuration.Microsoft_Graph_RetryCount_Desc)]
        [ConfigurationMap("MicrosoftGraphRetryCountExport")]
        [SettingsSection("Office365Groups")]
        public int? MicrosoftGraphRetryCount { get; set; }

        /// <summary>
        /// Besides the usual attributes, a File attribute ties this path to a settings key constant
        /// and the ExpressSetup settings type. It also takes a separate API description string and
        /// a boolean argument.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.MicrosoftGraphPfxCertificatePath_Name, Constants.LocalizedStrings.Configuration.MicrosoftGraphPfxCertificatePath_Desc)]
        [File(
            Constants.ConfigurationSettingsKeys.MicrosoftGraphPfxCertificatePathExport,
            PoweredBy.Common.Enums.SettingsType.ExpressSetup,
            Constants.LocalizedStrings.Configuration.MicrosoftGraphPfxCertificatePath_Desc_API,
            true
        )]
        [ConfigurationMap("MicrosoftGraphPfxCertificatePathExport")]
        [SettingsSection("AccountDetails")]
        public string MicrosoftGraphPfxCertificatePath { get; set; }

        /// <summary>
        /// Held as a plain string property with no validation; its section is AccountDetails, the
        /// same as the certificate path.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.MicrosoftGraphPfxCertificatePassword_Name, Constants.LocalizedStrings.Configuration.MicrosoftGraphPfxCertificatePassword_Desc)]
        [ConfigurationMap("MicrosoftGraphPfxCertificatePasswordExport")]
        [SettingsSection("AccountDetails")]
        public string MicrosoftGraphPfxCertificatePassword { get; set; }
        
        /// <summary>
        /// Free-form string with no format check. Its key, "Exchange2007WsExportTimeZone", follows
        /// a different naming pattern from the other Exchange keys here.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExportTimeZone_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExportTimeZone_Desc)]
        [ConfigurationMap("Exchange2007WsExportTimeZone")]
        [SettingsSection("CalendarOptions")]
        public string ExportTimeZone { get; set; }

        /// <summary>
        /// A nullable flag grouped with ExchangeWsPublicFolderUserName under PublicFolderOptions.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange2010_IncludePublicFolders_Name, Constants.LocalizedStrings.Configuration.Export_Exchange2010_IncludePublicFolders_Description)]
        [ConfigurationMap("ExchangeWsIncludePublicFoldersListExport")]
        [SettingsSection("PublicFolderOptions")]
        public bool? ExchangeWsIncludePublicFoldersList { get; set; }

        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange2010_PublicFolder_Name, Constants.LocalizedStrings.Configuration.Export_Exchange2010_PublicFolder_Description)]
        [RegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [ConfigurationMap("ExchangeWsPublicFolderUserNameExport")]
        [SettingsSection("PublicFolderOptions")]
        public string ExchangeWsPublicFolderUserName { get; set; }

        /// <summary>
        /// The key "ExportMailboxRules" carries no "Export" suffix.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Mail_Box_Rules_Name, Constants.LocalizedStrings.Configuration.Export_Mail_Box_Rules_Desc)]
        [ConfigurationMap("ExportMailboxRules")]
        [SettingsSection("UserOptions")]
        public bool? ExportMailboxRules { get; set; }

        /// <summary>
        /// A nullable enum under ContactOptions; no validation attribute restricts it.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_PrimaryContactType_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_PrimaryContactType_Desc)]
        [ConfigurationMap("ExchangeWsPrimaryContactType")]
        [SettingsSection("ContactOptions")]
        public PrimaryContactType? ExchangeWsPrimaryContactType { get; set; }

        /// <summary>
        /// A nullable flag under ContactOptions, keyed by its own property name.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Desc)]
        [ConfigurationMap("ExcludeGroupGALContactAliases")]
        [SettingsSection("ContactOptions")]
        public bool? ExcludeGroupGALContactAliases { get; set; }

        /// <summary>
        /// A list of strings with no validation on its entries. Null and an empty list are
        /// different states that this class does not merge.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Desc)]
        [ConfigurationMap("ExchangeWsExcludedItemTypes")]
        [SettingsSection("EmailOptions")]
        public List<string> ExchangeWsExcludedItemTypes { get; set; }

        /// <summary>
        /// Has the same shape as ExchangeWsExcludedItemTypes. Nothing in this class stops a value
        /// from appearing in both lists.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Desc)]
        [ConfigurationMap("ExchangeWsIncludedItemTypes")]
        [SettingsSection("EmailOptions")]
        public List<string> ExchangeWsIncludedItemTypes { get; set; }
        
        /// <summary>
        /// A nullable flag in EmailOptions next to the included and excluded item-type lists.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_ExchangeWsLogExcludedItems, Constants.LocalizedStrings.Configuration.Export_ExchangeWsLogExcludedItems_Description)]
        [ConfigurationMap("ExchangeWsLogExcludedItems")]
        [SettingsSection("EmailOptions")]
        public bool? ExchangeWsLogExcludedItems { get; set; }

        /// <summary>
        /// A nullable flag in EmailOptions; its configuration key is the property name.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Desc)]
        [ConfigurationMap("ExchangeWsMigrateSmimeUnmodified")]
        [SettingsSection("EmailOptions")]
        public bool? ExchangeWsMigrateSmimeUnmodified { get; set; }

        /// <summary>
        /// Despite the "Include" in its name, this property is a RecoverableItemsMigration enum
        /// rather than a flag.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Desc)]
        [ConfigurationMap("ExchangeWsIncludeRecoverableMailItems")]
        [SettingsSection("EmailOptions")]
        public RecoverableItemsMigration? ExchangeWsIncludeRecoverableMailItems { get; set; }

        /// <summary>
        /// Free text with no length or pattern limit.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Desc)]
        [ConfigurationMap("ExchangeWsRecoverableMailItemsLabel")]
        [SettingsSection("EmailOptions")]
        public string ExchangeWsRecoverableMailItemsLabel { get; set; }

        /// <summary>
        /// A list of ExtendedMapiPropertyName values; null and an empty list remain distinct.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange_PstExtendedMapiProperties_Name, Constants.LocalizedStrings.Configuration.Export_Exchange_PstExtendedMapiProperties_Description)]
        [ConfigurationMap("ExtendedMapiProperties")]
        [SettingsSection("EmailOptions")]
        public List<ExtendedMapiPropertyName> ExtendedMapiProperties { get; set; }

        /// <summary>
        /// One of the UserOptions flags, keyed by its own property name.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsDelegates_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsDelegates_Desc)]
        [ConfigurationMap("ExchangeWsDelegates")]
        [SettingsSection("UserOptions")]
        public bool? ExchangeWsDelegates { get; set; }

        /// <summary>
        /// A nullable flag in UserOptions, stored under the key "ExchangeWsSignatures".
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsSignatures_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsSignatures_Desc)]
        [ConfigurationMap("ExchangeWsSignatures")]
        [SettingsSection("UserOptions")]
        public bool? ExchangeWsSignatures { get; set; }

        /// <summary>
        /// Also a nullable UserOptions flag with no validation attribute.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Name, Constants.LocalizedStrings.Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Desc)]
        [ConfigurationMap("ExchangeWsOutOfOffice")]
        [SettingsSection("UserOptions")]
        public bool? ExchangeWsOutOfOffice { get; set; }

        /// <summary>
        /// Placed in CalendarOptions alongside ExportTimeZone.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Name, Constants.LocalizedStrings.Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Description)]
        [ConfigurationMap("ExchangeWsMigrateNonOrganizerAttendeeStatus")]
        [SettingsSection("CalendarOptions")]
        public bool? ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }

        /// <summary>
        /// Holds a StubArchiveType value and is the first of five Archive2Anywhere settings that
        /// share one section.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereType_Name, Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereType_Description)]
        [ConfigurationMap("ExchangeWsArchive2AnywhereType")]
        [SettingsSection("Archive2Anywhere")]
        public StubArchiveType? ExchangeWsArchive2AnywhereType { get; set; }

        /// <summary>
        /// No URL pattern is applied here, unlike DirectEwsUrl, so any string passes validation.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereUri_Name, Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereUri_Description)]
        [ConfigurationMap("ExchangeWsArchive2AnywhereUri")]
        [SettingsSection("Archive2Anywhere")]
        public string ExchangeWsArchive2AnywhereUri { get; set; }

        /// <summary>
        /// Held as a plain string in the same section as the Uri.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Name, Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Description)]
        [ConfigurationMap("ExchangeWsArchive2AnywhereApiKey")]
        [SettingsSection("Archive2Anywhere")]
        public string ExchangeWsArchive2AnywhereApiKey { get; set; }

        /// <summary>
        /// Has no Range attribute, so negative counts pass validation.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereRetry_Name, Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereRetry_Description)]
        [ConfigurationMap("ExchangeWsArchive2AnywhereRetry")]
        [SettingsSection("Archive2Anywhere")]
        public int? ExchangeWsArchive2AnywhereRetry { get; set; }

        /// <summary>
        /// Like the retry setting above it, this has no lower bound.
        /// </summary>
        [Localization(Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Name, Constants.LocalizedStrings.Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Description)]
        [ConfigurationMap("ExchangeWsArchive2AnywhereTimeout")]
        [SettingsSection("Archive2Anywhere")]
        public int? ExchangeWsArchive2AnywhereTimeout { get; set; }
    }
}
