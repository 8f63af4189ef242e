namespace PoweredBy.Web.Models.Configuration
{
    using System.Collections.Generic;

    using mireza.Common;
    using mireza.Migration.Core;

    using PoweredBy.Localization.Attributes;

    /// <summary>
    /// The base office exchange advanced model.
    /// </summary>
    public abstract class BaseOfficeExchangeAdvancedModel
    {
        /// <summary>
        /// Gets or sets the direct ews url.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_DirectEwsUrl_Name", "Configuration.Export_OfficeExchange_DirectEwsUrl_Desc")]
        public string DirectEwsUrl { get; set; }

        /// <summary>
        /// Gets or sets the authentication method.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.Export_OfficeExchange_AuthenticationMethod_Desc")]
        public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use logged in credentials.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name", "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc")]
        public bool UseLoggedInCredentials { get; set; }

        /// <summary>
        /// Gets or sets the credential method.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_CredentialMethod_Name", "Configuration.Export_OfficeExchange_CredentialMethod_Desc")]
        public ExchangeCredentialMethod CredentialMethod { get; set; }

        /// <summary>
        /// Gets or sets the powershell variables.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_PowershellVariables_Name", "Configuration.Export_OfficeExchange_PowershellVariables_Desc")]
        public List<NameValueStringPair> PowershellVariables { get; set; }

        /// <summary>
        /// Gets or sets the powershell scripts.
        /// </summary>
        public List<int> PowershellScriptIds { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        [IntegerOnlyAttribute]
        [LocalizedRangeAttribute]
        [LocalizationAttribute("Configuration.Export_OfficeExchange_RetryCount_Name", "Configuration.Export_OfficeExchange_RetryCount_Desc")]
        [LocalizedRequiredAttribute]
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        [LocalizedRangeAttribute]
        [IntegerOnlyAttribute]
        [LocalizationAttribute("Configuration.Export_OfficeExchange_Timeout_Name", "Configuration.Export_OfficeExchange_Timeout_Desc")]
        public int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws max wait time.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_MaxWaitTimeExport_Name", "Configuration.Export_MaxWaitTimeExport_Desc")]
        [LocalizedRangeAttribute]
        [IntegerOnlyAttribute]
        public long ExchangeWsMaxWaitTime { get; set; }

        /// <summary>
        /// Gets or sets an anchor mailbox.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_AnchorMailbox_Name", "Configuration.Export_OfficeExchange_AnchorMailbox_Desc")]
        public bool AnchorMailbox { get; set; }

        /// <summary>
        /// Gets or sets the share point admin url.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointAdminUrl_Name", "Configuration.Import_OfficeExchange_SharePointAdminUrl_Desc")]
        [LocalizedRegularExpressionAttribute("^https\\://[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        public string SharePointAdminUrl { get; set; }

        /// <summary>
        /// Gets or sets the share point retry count.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointRetryCount_Name", "Configuration.Import_OfficeExchange_SharePointRetryCount_Desc")]
        [LocalizedRequiredAttribute]
        [LocalizedRangeAttribute]
        [IntegerOnlyAttribute]
        public int SharePointRetryCount { get; set; }

        /// <summary>
        /// Gets or sets the share point timeout.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointTimeout_Name", "Configuration.Import_OfficeExchange_SharePointTimeout_Desc")]
        [LocalizedRangeAttribute]
        [IntegerOnlyAttribute]
        [LocalizedRequiredAttribute]
        public int SharePointTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether share point hybrid.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePoint_Hybrid_Name", "Configuration.Import_OfficeExchange_SharePoint_Hybrid_Desc")]
        public bool SharePointHybrid { get; set; }

        /// <summary>
        /// Gets or sets the share point team site url.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Name", "Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Desc")]
        public string SharePointTeamSiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the share point my sites url.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Name", "Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Desc")]
        public string SharePointMySitesUrl { get; set; }

        /// <summary>
        /// Gets or sets the share point team site sub path.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointTeamSiteSubPath_Name", "Configuration.Import_OfficeExchange_SharePointTeamSiteSubPath_Desc")]
        public SharePointTeamSiteSubPath SharePointTeamSiteSubPath { get; set; }

        /// <summary>
        /// Gets or sets the share point document sharing type.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_DocumentSharing_Name", "Configuration.Export_OfficeExchange_DocumentSharing_Desc")]
        public DocumentEmailSharingType SharePointDocumentSharingType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exchange ws delegates.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsDelegates_Name", "Configuration.Export_OfficeExchange_ExchangeWsDelegates_Desc")]
        public bool ExchangeWsDelegates { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exchange ws signatures.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsSignatures_Name", "Configuration.Export_OfficeExchange_ExchangeWsSignatures_Desc")]
        public bool ExchangeWsSignatures { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exchange ws out of office.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Name", "Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Desc")]
        public bool ExchangeWsOutOfOffice { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws excluded item types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Name", "Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Desc")]
        public List<string> ExchangeWsExcludedItemTypes { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether exchange ws migrate smime unmodified.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Name", "Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Desc")]
        public bool ExchangeWsMigrateSmimeUnmodified { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws include recoverable mail items.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Name", "Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Desc")]
        public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws recoverable recoverable mail items label.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Name", "Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Desc")]
        public string ExchangeWsRecoverableMailItemsLabel { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws include public folders list.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange2010_IncludePublicFolders_Name", "Configuration.Export_Exchange2010_IncludePublicFolders_Description")]
        public bool ExchangeWsIncludePublicFoldersList { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws public folder user name.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange2010_PublicFolder_Name", "Configuration.Export_Exchange2010_PublicFolder_Description")]
        public string ExchangeWsPublicFolderUserName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exchange ws log excluded items.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_ExchangeWsLogExcludedItems", "Configuration.Export_ExchangeWsLogExcludedItems_Description")]
        public bool ExchangeWsLogExcludedItems { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws included item types.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Name", "Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Desc")]
        public List<string> ExchangeWsIncludedItemTypes { get; set; }

        /// <summary>
        /// Gets or sets the extended mapi properties.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange_PstExtendedMapiProperties_Name", "Configuration.Export_Exchange_PstExtendedMapiProperties_Description")]
        public List<ExtendedMapiPropertyName> ExtendedMapiProperties { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws archive 2 anywhere type.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange_PstArchive2AnywhereType_Name", "Configuration.Export_Exchange_PstArchive2AnywhereType_Description")]
        public StubArchiveType ExchangeWsArchive2AnywhereType { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws archive 2 anywhere uri.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange_PstArchive2AnywhereUri_Name", "Configuration.Export_Exchange_PstArchive2AnywhereUri_Description")]
        public string ExchangeWsArchive2AnywhereUri { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws archive 2 anywhere api key.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Name", "Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Description")]
        public string ExchangeWsArchive2AnywhereApiKey { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws archive 2 anywhere retry.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange_PstArchive2AnywhereRetry_Name", "Configuration.Export_Exchange_PstArchive2AnywhereRetry_Description")]
        public int ExchangeWsArchive2AnywhereRetry { get; set; }

        /// <summary>
        /// Gets or sets the exchange ws archive 2 anywhere timeout.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Name", "Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Description")]
        public int ExchangeWsArchive2AnywhereTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether exchange ws migrate non organizer attendee status.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Name", "Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Description")]
        public bool ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }

        /// <summary>
        /// Gets or sets the microsoft graph client id.
        /// </summary>
        [LocalizationAttribute("Configuration.Microsoft_Graph_Client_Id_Name", "Configuration.Microsoft_Graph_Client_Id_Desc")]
        public string MicrosoftGraphClientId { get; set; }

        /// <summary>
        /// Gets or sets the microsoft graph client secret.
        /// </summary>
        [LocalizationAttribute("Configuration.Microsoft_Graph_Client_Secret_Name", "Configuration.Microsoft_Graph_Client_Secret_Desc")]
        public string MicrosoftGraphClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the office 365 group email.
        /// </summary>
        [LocalizationAttribute("Configuration.Office_365_Group_Email_Name", "Configuration.Office_365_Group_Email_Desc")]
        public string Office365GroupEmail { get; set; }

        /// <summary>
        /// Gets or sets the microsoft graph timeout.
        /// </summary>
        [LocalizationAttribute("Configuration.Microsoft_Graph_Timeout_Name", "Configuration.Microsoft_Graph_Timeout_Desc")]
        public int MicrosoftGraphTimeout { get; set; }

        /// <summary>
        /// Gets or sets the microsoft graph retry count.
        /// </summary>
        [LocalizationAttribute("Configuration.Microsoft_Graph_RetryCount_Name", "Configuration.Microsoft_Graph_RetryCount_Desc")]
        public int MicrosoftGraphRetryCount { get; set; }

        /// <summary>
        /// Gets or sets the office 365 group document library name.
        /// </summary>
        [LocalizationAttribute("Configuration.Office365_Group_Document_Library_Name_Name", "Configuration.Office365_Group_Document_Library_Name_Desc")]
        public string Office365GroupDocumentLibraryName { get; set; }

        /// <summary>
        /// Gets or sets the share point default document library name.
        /// </summary>
        [LocalizationAttribute("Configuration.SharePointDefaultDocumentLibraryName_Name", "Configuration.SharePointDefaultDocumentLibraryName_Desc")]
        public string SharePointDefaultDocumentLibraryName { get; set; }
    }
}
