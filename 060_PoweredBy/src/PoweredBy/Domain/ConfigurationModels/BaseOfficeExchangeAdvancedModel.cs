/*
 * An abstract settings base class inheriting from SettingsOptions, holding shared options for a
 * mailbox migration connection: account and credential choices, transfer retry and timeout values,
 * OneDrive and SharePoint targets, message and folder filters, archive stub access, calendar
 * options and Microsoft Graph app credentials. It has no methods; each public property carries a
 * Localization attribute with a name key and a description key, and a SettingsSection key that
 * groups it. Some properties also carry validation attributes: regular expressions, ranges,
 * required or integer-only markers. Derived models inherit all of these properties unchanged.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Integration base configuration model
    /// </summary>
    public abstract class BaseOfficeExchangeAdvancedModel : SettingsOptions
    {
        #region Account Details

        /// <summary>
        /// The pattern makes both the scheme (http, https or ftp, in any letter case) and the "://"
        /// optional, so "mail.example.com/EWS/Exchange.asmx" matches just as the full https form
        /// does. The host needs at least one dot and a final label of two or three letters. An
        /// optional port may be letters or digits, followed by an optional path.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_DirectEwsUrl_Name", "Configuration.Export_OfficeExchange_DirectEwsUrl_Desc")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [SettingsSection("AccountDetails")]
        public string DirectEwsUrl { get; set; }

        #endregion

        #region Account Details - other

        /// <summary>
        /// The #region blocks have no runtime effect. Each property is grouped only by the key in
        /// its SettingsSection attribute, so all three properties here share "AccountDetails" with
        /// DirectEwsUrl above.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.Export_OfficeExchange_AuthenticationMethod_Desc")]
        [SettingsSection("AccountDetails")]
        public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

        /// <summary>
        /// This flag and CredentialMethod are separate, independent settings. Nothing in this class
        /// ties either of them to AuthenticationMethod or keeps them consistent with it.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name", "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc")]
        [SettingsSection("AccountDetails")]
        public bool UseLoggedInCredentials { get; set; }

        [Localization("Configuration.Export_OfficeExchange_CredentialMethod_Name", "Configuration.Export_OfficeExchange_CredentialMethod_Desc")]
        [SettingsSection("AccountDetails")]
        public ExchangeCredentialMethod CredentialMethod { get; set; }

        #endregion

        #region Transfer Settings

        /// <summary>
        /// RetryCount is the only setting in this transfer group that also carries
        /// LocalizedRequired. Timeout and ExchangeWsMaxWaitTime take only a range check and the
        /// integer-only marker.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_RetryCount_Name", "Configuration.Export_OfficeExchange_RetryCount_Desc")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int RetryCount { get; set; }

        [Localization("Configuration.Export_OfficeExchange_Timeout_Name", "Configuration.Export_OfficeExchange_Timeout_Desc")]
        [LocalizedRange]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int Timeout { get; set; }

        /// <summary>
        /// The value is a long, unlike the int retry and timeout values, yet it still carries
        /// IntegerOnly. Its localization keys omit the OfficeExchange segment that most keys in
        /// this class use.
        /// </summary>
        [Localization("Configuration.Export_MaxWaitTimeExport_Name", "Configuration.Export_MaxWaitTimeExport_Desc")]
        [LocalizedRange]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public long ExchangeWsMaxWaitTime { get; set; }

        [Localization("Configuration.Export_OfficeExchange_AnchorMailbox_Name", "Configuration.Export_OfficeExchange_AnchorMailbox_Desc")]
        [SettingsSection("TransferSettings")]
        public bool AnchorMailbox { get; set; }

        #endregion

        #region OneDrive Business Account

        [Localization("Configuration.Import_OfficeExchange_SharePointAdminUrl_Name", "Configuration.Import_OfficeExchange_SharePointAdminUrl_Desc")]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]):\\/\\/[a-zA-Z0-9-.]+\\.[a-zA-Z]{2,3}(:[0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string SharePointAdminUrl { get; set; }

        [Localization("Configuration.Import_OfficeExchange_Cloud_Deployment_Name", "Configuration.Import_OfficeExchange_Cloud_Deployment_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public AzureEnvironment AzureEnvironment { get; set; }

        [Localization("Configuration.Import_OfficeExchange_SharePointRetryCount_Name", "Configuration.Import_OfficeExchange_SharePointRetryCount_Desc")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int SharePointRetryCount { get; set; }

        /// <summary>
        /// Unlike Timeout in the transfer group, both SharePoint retry and timeout values are
        /// marked required as well as range-checked.
        /// </summary>
        [Localization("Configuration.Import_OfficeExchange_SharePointTimeout_Name", "Configuration.Import_OfficeExchange_SharePointTimeout_Desc")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int SharePointTimeout { get; set; }

        [Localization("Configuration.Import_OfficeExchange_SharePoint_Hybrid_Name", "Configuration.Import_OfficeExchange_SharePoint_Hybrid_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool SharePointHybrid { get; set; }

        [Localization("Configuration.Import_OfficeExchange_Document_Versions_Name", "Configuration.Import_OfficeExchange_Document_Versions_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public DocumentVersions PreviousDocumentVersions { get; set; }

        /// <summary>
        /// This is the only property that uses LocalizationSettingWarning instead of Localization.
        /// It takes a third key, for a warning text, after the name and description keys. The
        /// property is a separate on/off switch next to the PreviousDocumentVersions choice above.
        /// </summary>
        [LocalizationSettingWarning("Configuration.Import_OfficeExchange_Document_Versions_Enabled_Name", "Configuration.Import_OfficeExchange_Document_Versions_Enabled_Desc", "Configuration.Import_OfficeExchange_Document_Versions_Enabled_Setting_Warning")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool PreviousDocumentVersionsEnabled { get; set; }

        [Localization("Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Name", "Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string SharePointTeamSiteUrl { get; set; }

        [Localization("Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Name", "Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string SharePointMySitesUrl { get; set; }

        [Localization("Configuration.Export_OfficeExchange_DocumentSharing_Name", "Configuration.Export_OfficeExchange_DocumentSharing_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public DocumentEmailSharingType SharePointDocumentSharingType { get; set; }

        #endregion

        #region Migration Options

        [Localization("Configuration.Export_OfficeExchange_ExchangeWsDelegates_Name", "Configuration.Export_OfficeExchange_ExchangeWsDelegates_Desc")]
        [SettingsSection("OtherOptions")]
        public bool ExchangeWsDelegates { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExchangeWsSignatures_Name", "Configuration.Export_OfficeExchange_ExchangeWsSignatures_Desc")]
        [SettingsSection("OtherOptions")]
        public bool ExchangeWsSignatures { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Name", "Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Desc")]
        [SettingsSection("OtherOptions")]
        public bool ExchangeWsOutOfOffice { get; set; }

        [Localization("Configuration.Export_Mail_Box_Rules_Name", "Configuration.Export_Mail_Box_Rules_Desc")]
        [SettingsSection("OtherOptions")]
        public bool ExportMailboxRules { get; set; }

        /// <summary>
        /// This list is never initialised here, so it is null until a caller or deserialiser
        /// assigns it. Code that reads it, or ExchangeWsIncludedItemTypes, must allow for null as
        /// well as for an empty list.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Name", "Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Desc")]
        [SettingsSection("MessageOptions")]
        public List<string> ExchangeWsExcludedItemTypes { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Name", "Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Desc")]
        [SettingsSection("MessageOptions")]
        public bool ExchangeWsMigrateSmimeUnmodified { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Name", "Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Desc")]
        [SettingsSection("MessageOptions")]
        public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems { get; set; }

        /// <summary>
        /// The pattern needs one or more characters, none of them from the listed punctuation.
        /// Spaces are allowed, so "Recovered Items" passes, while "Recovered.Items" or "Items/Old"
        /// fails on the dot or slash.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Name", "Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Desc")]
        [LocalizedRegularExpression("^[^!~`@#$%\\^&*()+={}\\[\\]|:;\"'<>.?\\/.]+$")]
        [SettingsSection("MessageOptions")]
        public string ExchangeWsRecoverableMailItemsLabel { get; set; }

        [Localization("Configuration.Export_Exchange2010_IncludePublicFolders_Name", "Configuration.Export_Exchange2010_IncludePublicFolders_Description")]
        [SettingsSection("PublicFolders")]
        public bool ExchangeWsIncludePublicFoldersList { get; set; }

        [Localization("Configuration.Export_Exchange2010_PublicFolder_Name", "Configuration.Export_Exchange2010_PublicFolder_Description")]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [SettingsSection("PublicFolders")]
        public string ExchangeWsPublicFolderUserName { get; set; }

        /// <summary>
        /// Sits in the "MessageOptions" section even though it is declared among the public folder
        /// settings. Only the SettingsSection key, not the position in this file, decides its
        /// group.
        /// </summary>
        [Localization("Configuration.Export_ExchangeWsLogExcludedItems", "Configuration.Export_ExchangeWsLogExcludedItems_Description")]
        [SettingsSection("MessageOptions")]
        public bool ExchangeWsLogExcludedItems { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Name", "Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Desc")]
        [SettingsSection("MessageOptions")]
        public List<string> ExchangeWsIncludedItemTypes { get; set; }

        /// <summary>
        /// Like the item type lists, this list of extended MAPI property names starts out null
        /// rather than empty.
        /// </summary>
        [Localization("Configuration.Export_Exchange_PstExtendedMapiProperties_Name", "Configuration.Export_Exchange_PstExtendedMapiProperties_Description")]
        [SettingsSection("MapiPropertiesOptions")]
        public List<ExtendedMapiPropertyName> ExtendedMapiProperties { get; set; }

        #endregion

        #region Archive2Anywhere Options
        /// <summary>
        /// The five Archive2Anywhere values are plain properties with no validation attributes. The
        /// URI is not checked by a pattern, and the retry and timeout are not range-limited, unlike
        /// the transfer and SharePoint counterparts.
        /// </summary>
        [Localization("Configuration.Export_Exchange_PstArchive2AnywhereType_Name", "Configuration.Export_Exchange_PstArchive2AnywhereType_Description")]
        [SettingsSection("Archive2Anywhere")]
        public StubArchiveType ExchangeWsArchive2AnywhereType { get; set; }

        [Localization("Configuration.Export_Exchange_PstArchive2AnywhereUri_Name", "Configuration.Export_Exchange_PstArchive2AnywhereUri_Description")]
        [SettingsSection("Archive2Anywhere")]
        public string ExchangeWsArchive2AnywhereUri { get; set; }

        [Localization("Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Name", "Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Description")]
        [SettingsSection("Archive2Anywhere")]
        public string ExchangeWsArchive2AnywhereApiKey { get; set; }

        [Localization("Configuration.Export_Exchange_PstArchive2AnywhereRetry_Name", "Configuration.Export_Exchange_PstArchive2AnywhereRetry_Description")]
        [SettingsSection("Archive2Anywhere")]
        public int ExchangeWsArchive2AnywhereRetry { get; set; }

        [Localization("Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Name", "Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Description")]
        [SettingsSection("Archive2Anywhere")]
        public int ExchangeWsArchive2AnywhereTimeout { get; set; }

        #endregion

        #region Calendar Options
        [Localization("Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Name", "Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Description")]
        [SettingsSection("CalendarOptions")]
        public bool ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }
        #endregion

        #region Office 365 Group Properties
        /// <summary>
        /// The pattern accepts a GUID as 8-4-4-4-12 hexadecimal digits, with or without surrounding
        /// braces. For example, "{0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0}" and the same text without
        /// braces both match.
        /// </summary>
        [Localization("Configuration.Microsoft_Graph_Client_Id_Name", "Configuration.Microsoft_Graph_Client_Id_Desc")]
        [LocalizedRegularExpression("^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$")]
        [ModernAuthRequired(false)]
        [SettingsSection("Office365Groups")]
        public string MicrosoftGraphClientId { get; set; }

        /// <summary>
        /// The delegated client id has no GUID pattern, unlike MicrosoftGraphClientId above.
        /// </summary>
        [Localization("Configuration.Microsoft_Graph_Client_Id_Delegated_Name", "Configuration.Microsoft_Graph_Client_Id_Delegated_Desc")]
        [SettingsSection("Office365Groups")]
        public string MicrosoftGraphClientIdDelegated { get; set; }

        /// <summary>
        /// Declared in the Office 365 region, but its SettingsSection is "AccountDetails". It is
        /// therefore grouped with the account settings, not with the other Graph values.
        /// </summary>
        [Localization("Configuration.Microsoft_Graph_Client_Secret_Name", "Configuration.Microsoft_Graph_Client_Secret_Desc")]
        [SettingsSection("AccountDetails")]
        public string MicrosoftGraphClientSecret { get; set; }

        [Localization("Configuration.Office_365_Group_Email_Name", "Configuration.Office_365_Group_Email_Desc")]
        [LocalizedRegularExpression("^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [SettingsSection("Office365Groups")]
        public string Office365GroupEmail { get; set; }

        /// <summary>
        /// The Graph timeout and retry count carry no range, required or integer-only attributes,
        /// unlike the EWS and SharePoint equivalents.
        /// </summary>
        [Localization("Configuration.Microsoft_Graph_Timeout_Name", "Configuration.Microsoft_Graph_Timeout_Desc")]
        [SettingsSection("Office365Groups")]
        public int MicrosoftGraphTimeout { get; set; }

        [Localization("Configuration.Microsoft_Graph_RetryCount_Name", "Configuration.Microsoft_Graph_RetryCount_Desc")]
        [SettingsSection("Office365Groups")]
        public int MicrosoftGraphRetryCount { get; set; }

        /// <summary>
        /// The two File attributes register this one property under different keys per
        /// SettingsType. One key is for Export and one is for Import, and both share the same API
        /// description key.
        /// </summary>
        [Localization("Configuration.MicrosoftGraphPfxCertificatePath_Name", "Configuration.MicrosoftGraphPfxCertificatePath_Desc")]
        [ModernAuthRequired(false)]
        [SettingsSection("AccountDetails")]
        [File("MicrosoftGraphPfxCertificatePathExport", SettingsType.Export, "Configuration.MicrosoftGraphPfxCertificatePath_Desc_API", true)]
        [File("MicrosoftGraphPfxCertificatePath", SettingsType.Import, "Configuration.MicrosoftGraphPfxCertificatePath_Desc_API", true)]
        public string MicrosoftGraphPfxCertificatePath { get; set; }

        [Localization("Configuration.MicrosoftGraphPfxCertificatePassword_Name", "Configuration.MicrosoftGraphPfxCertificatePassword_Desc")]
        [SettingsSection("AccountDetails")]
        public string MicrosoftGraphPfxCertificatePassword { get; set; }

        [Localization("Configuration.Office365_Group_Document_Library_Name_Name", "Configuration.Office365_Group_Document_Library_Name_Desc")]
        [SettingsSection("Office365Groups")]
        public string Office365GroupDocumentLibraryName { get; set; }
        #endregion

        #region Office365 appointments body type
        /// <summary>
        /// This is the second property in the "CalendarOptions" section, together with
        /// ExchangeWsMigrateNonOrganizerAttendeeStatus, even though it sits in its own region.
        /// </summary>
        [Localization("Configuration.OfficeAppointmentBodyType_Name", "Configuration.OfficeAppointmentBodyType_Desc")]
        [SettingsSection("CalendarOptions")]
        public OfficeAppointmentBodyType OfficeAppointmentBodyType { get; set; }
        #endregion
    }
}
