namespace mireza.Migration.Core
{
    public static partial class Constants
    {
        /// <summary>Text shown when the licence check refuses a licence and gives no reason of its own.</summary>
        public const string InvalidLicense = "The licence is not valid for this migration.";

        /// <summary>Suffix of the side file SQLite keeps next to a database while writing.</summary>
        public const string SQLITE_LOCKING_FILE_NAME = "-journal";

        /// <summary>
        /// File patterns of the admin and verify reports left in a migration's Static folder; the
        /// admin reports also exist with a prefix per kind of user, the verify reports with the
        /// preflight prefix.
        /// </summary>
        public const string BD_ADMIN_XML_PATTERN = "admin*.xml";

        /// <summary>
        /// The folder an environment scan item gets when none is given: the root, so the whole
        /// mailbox, drive or storage of that item is scanned.
        /// </summary>
        public const string DEFAULT_SCAN_EMAIL_FOLDER = "/";
        public const string DEFAULT_SCAN_DOCUMENTS_FOLDER = "/";
        public const string DEFAULT_SCAN_STORAGE_FOLDER = "/";
        public const string BD_ADMIN_XML_PATTERN_EXCHANGEUSER = "exchangeuser_";
        public const string BD_ADMIN_XML_PATTERN_GNUSER = "gnuser_";
        public const string BD_ADMIN_XML_PATTERN_EXUSER = "exuser_";
        public const string BD_PREFLIGHT_IMPORT_PATTERN = "preflight_";
        public const string BD_VERIFY_REPORT_PATTERN = "verify*.xml";

        /// <summary>Staging of large files in chunks.</summary>
        public static class ChunkConstants
        {
            /// <summary>Start of the paths of chunk staging folders (UNC shares).</summary>
            public const string TEMP_FOLDER = @"\\";
        }

        /// <summary>Keys of configuration settings, as the settings maps name them.</summary>
        public static class ConfigurationSettingsKeys
        {
            public const string MicrosoftGraphPfxCertificatePathExport = "MicrosoftGraphPfxCertificatePathExport";
        }

        /// <summary>Addresses of the portal that migration statistics and scan results are sent to.</summary>
        public static class Urls
        {
            public static class Portal
            {
                public static readonly string TIME_AGGREGATE_STATISTICS_URL = mireza.Common.PortalUrls.TIME_AGGREGATE_STATISTICS_URL;
                public static readonly string USER_AGGREGATE_STATISTICS_URL = mireza.Common.PortalUrls.USER_AGGREGATE_STATISTICS_URL;
                public static readonly string DOMAIN_AGGREGATE_STATISTICS_URL = mireza.Common.PortalUrls.DOMAIN_AGGREGATE_STATISTICS_URL;
                public static readonly string PLATFORM_API_STATS = mireza.Common.PortalUrls.TRACKER_BASE_URL + "/v2/apistats";
                public static readonly string ENVIRONMENT_SCAN_URL = mireza.Common.PortalUrls.TRACKER_BASE_URL + "/v2/environmentscan";
            }
        }

        /// <summary>Localization keys ("Resource.Key") of the configuration settings' names and descriptions.</summary>
        public static class LocalizedStrings
        {
            public static class Configuration
            {
                public const string Export_Exchange2010_IncludePublicFolders_Description = "Configuration.Export_Exchange2010_IncludePublicFolders_Description";
                public const string Export_Exchange2010_IncludePublicFolders_Name = "Configuration.Export_Exchange2010_IncludePublicFolders_Name";
                public const string Export_Exchange2010_PublicFolder_Description = "Configuration.Export_Exchange2010_PublicFolder_Description";
                public const string Export_Exchange2010_PublicFolder_Name = "Configuration.Export_Exchange2010_PublicFolder_Name";
                public const string Export_ExchangeWsLogExcludedItems = "Configuration.Export_ExchangeWsLogExcludedItems";
                public const string Export_ExchangeWsLogExcludedItems_Description = "Configuration.Export_ExchangeWsLogExcludedItems_Description";
                public const string Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Description = "Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Description";
                public const string Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Name = "Configuration.Export_ExchangeWsMigrateNonOrganizerAttendeeStatus_Name";
                public const string Export_Exchange_PstArchive2AnywhereApiKey_Description = "Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Description";
                public const string Export_Exchange_PstArchive2AnywhereApiKey_Name = "Configuration.Export_Exchange_PstArchive2AnywhereApiKey_Name";
                public const string Export_Exchange_PstArchive2AnywhereRetry_Description = "Configuration.Export_Exchange_PstArchive2AnywhereRetry_Description";
                public const string Export_Exchange_PstArchive2AnywhereRetry_Name = "Configuration.Export_Exchange_PstArchive2AnywhereRetry_Name";
                public const string Export_Exchange_PstArchive2AnywhereTimeout_Description = "Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Description";
                public const string Export_Exchange_PstArchive2AnywhereTimeout_Name = "Configuration.Export_Exchange_PstArchive2AnywhereTimeout_Name";
                public const string Export_Exchange_PstArchive2AnywhereType_Description = "Configuration.Export_Exchange_PstArchive2AnywhereType_Description";
                public const string Export_Exchange_PstArchive2AnywhereType_Name = "Configuration.Export_Exchange_PstArchive2AnywhereType_Name";
                public const string Export_Exchange_PstArchive2AnywhereUri_Description = "Configuration.Export_Exchange_PstArchive2AnywhereUri_Description";
                public const string Export_Exchange_PstArchive2AnywhereUri_Name = "Configuration.Export_Exchange_PstArchive2AnywhereUri_Name";
                public const string Export_Exchange_PstExtendedMapiProperties_Description = "Configuration.Export_Exchange_PstExtendedMapiProperties_Description";
                public const string Export_Exchange_PstExtendedMapiProperties_Name = "Configuration.Export_Exchange_PstExtendedMapiProperties_Name";
                public const string Export_Mail_Box_Rules_Desc = "Configuration.Export_Mail_Box_Rules_Desc";
                public const string Export_Mail_Box_Rules_Name = "Configuration.Export_Mail_Box_Rules_Name";
                public const string Export_MaxWaitTimeExport_Desc = "Configuration.Export_MaxWaitTimeExport_Desc";
                public const string Export_MaxWaitTimeExport_Name = "Configuration.Export_MaxWaitTimeExport_Name";
                public const string Export_OfficeExchange_AnchorMailbox_Desc = "Configuration.Export_OfficeExchange_AnchorMailbox_Desc";
                public const string Export_OfficeExchange_AnchorMailbox_Name = "Configuration.Export_OfficeExchange_AnchorMailbox_Name";
                public const string Export_OfficeExchange_AuthenticationMethod_Desc = "Configuration.Export_OfficeExchange_AuthenticationMethod_Desc";
                public const string Export_OfficeExchange_AuthenticationMethod_Name = "Configuration.Export_OfficeExchange_AuthenticationMethod_Name";
                public const string Export_OfficeExchange_CredentialMethod_Desc = "Configuration.Export_OfficeExchange_CredentialMethod_Desc";
                public const string Export_OfficeExchange_CredentialMethod_Name = "Configuration.Export_OfficeExchange_CredentialMethod_Name";
                public const string Export_OfficeExchange_DirectEwsUrl_Desc = "Configuration.Export_OfficeExchange_DirectEwsUrl_Desc";
                public const string Export_OfficeExchange_DirectEwsUrl_Name = "Configuration.Export_OfficeExchange_DirectEwsUrl_Name";
                public const string Export_OfficeExchange_DocumentSharing_Desc = "Configuration.Export_OfficeExchange_DocumentSharing_Desc";
                public const string Export_OfficeExchange_DocumentSharing_Name = "Configuration.Export_OfficeExchange_DocumentSharing_Name";
                public const string Export_OfficeExchange_ExchangeWsDelegates_Desc = "Configuration.Export_OfficeExchange_ExchangeWsDelegates_Desc";
                public const string Export_OfficeExchange_ExchangeWsDelegates_Name = "Configuration.Export_OfficeExchange_ExchangeWsDelegates_Name";
                public const string Export_OfficeExchange_ExchangeWsExcludedItemTypes_Desc = "Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Desc";
                public const string Export_OfficeExchange_ExchangeWsExcludedItemTypes_Name = "Configuration.Export_OfficeExchange_ExchangeWsExcludedItemTypes_Name";
                public const string Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Desc = "Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Desc";
                public const string Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Name = "Configuration.Export_OfficeExchange_ExchangeWsIncludeRecoverableMailItems_Name";
                public const string Export_OfficeExchange_ExchangeWsIncludedItemTypes_Desc = "Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Desc";
                public const string Export_OfficeExchange_ExchangeWsIncludedItemTypes_Name = "Configuration.Export_OfficeExchange_ExchangeWsIncludedItemTypes_Name";
                public const string Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Desc = "Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Desc";
                public const string Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Name = "Configuration.Export_OfficeExchange_ExchangeWsMigrateSmimeUnmodified_Name";
                public const string Export_OfficeExchange_ExchangeWsOutOfOffice_Desc = "Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Desc";
                public const string Export_OfficeExchange_ExchangeWsOutOfOffice_Name = "Configuration.Export_OfficeExchange_ExchangeWsOutOfOffice_Name";
                public const string Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Desc = "Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Desc";
                public const string Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Name = "Configuration.Export_OfficeExchange_ExchangeWsRecoverableMailItemsLabel_Name";
                public const string Export_OfficeExchange_ExchangeWsSignatures_Desc = "Configuration.Export_OfficeExchange_ExchangeWsSignatures_Desc";
                public const string Export_OfficeExchange_ExchangeWsSignatures_Name = "Configuration.Export_OfficeExchange_ExchangeWsSignatures_Name";
                public const string Export_OfficeExchange_ExcludeGroupGALContactAliases_Desc = "Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Desc";
                public const string Export_OfficeExchange_ExcludeGroupGALContactAliases_Name = "Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Name";
                public const string Export_OfficeExchange_ExportTimeZone_Desc = "Configuration.Export_OfficeExchange_ExportTimeZone_Desc";
                public const string Export_OfficeExchange_ExportTimeZone_Name = "Configuration.Export_OfficeExchange_ExportTimeZone_Name";
                public const string Export_OfficeExchange_PrimaryContactType_Desc = "Configuration.Export_OfficeExchange_PrimaryContactType_Desc";
                public const string Export_OfficeExchange_PrimaryContactType_Name = "Configuration.Export_OfficeExchange_PrimaryContactType_Name";
                public const string Export_OfficeExchange_RetryCount_Desc = "Configuration.Export_OfficeExchange_RetryCount_Desc";
                public const string Export_OfficeExchange_RetryCount_Name = "Configuration.Export_OfficeExchange_RetryCount_Name";
                public const string Export_OfficeExchange_SharePoint_MySites_Url_Desc = "Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Desc";
                public const string Export_OfficeExchange_SharePoint_MySites_Url_Name = "Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Name";
                public const string Export_OfficeExchange_Timeout_Desc = "Configuration.Export_OfficeExchange_Timeout_Desc";
                public const string Export_OfficeExchange_Timeout_Name = "Configuration.Export_OfficeExchange_Timeout_Name";
                public const string Export_OfficeExchange_UseLoggedInCredentials_Desc = "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc";
                public const string Export_OfficeExchange_UseLoggedInCredentials_Name = "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name";
                public const string Import_OfficeExchange_Cloud_Deployment_Desc = "Configuration.Import_OfficeExchange_Cloud_Deployment_Desc";
                public const string Import_OfficeExchange_Cloud_Deployment_Name = "Configuration.Import_OfficeExchange_Cloud_Deployment_Name";
                public const string Import_OfficeExchange_SharePointAdminUrl_Desc = "Configuration.Import_OfficeExchange_SharePointAdminUrl_Desc";
                public const string Import_OfficeExchange_SharePointAdminUrl_Name = "Configuration.Import_OfficeExchange_SharePointAdminUrl_Name";
                public const string Import_OfficeExchange_SharePointRetryCount_Desc = "Configuration.Import_OfficeExchange_SharePointRetryCount_Desc";
                public const string Import_OfficeExchange_SharePointRetryCount_Name = "Configuration.Import_OfficeExchange_SharePointRetryCount_Name";
                public const string Import_OfficeExchange_SharePointTeamSiteUrl_Desc = "Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Desc";
                public const string Import_OfficeExchange_SharePointTeamSiteUrl_Name = "Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Name";
                public const string Import_OfficeExchange_SharePointTimeout_Desc = "Configuration.Import_OfficeExchange_SharePointTimeout_Desc";
                public const string Import_OfficeExchange_SharePointTimeout_Name = "Configuration.Import_OfficeExchange_SharePointTimeout_Name";
                public const string Import_OfficeExchange_SharePoint_Hybrid_Desc = "Configuration.Import_OfficeExchange_SharePoint_Hybrid_Desc";
                public const string Import_OfficeExchange_SharePoint_Hybrid_Name = "Configuration.Import_OfficeExchange_SharePoint_Hybrid_Name";
                public const string MicrosoftGraphPfxCertificatePassword_Desc = "Configuration.MicrosoftGraphPfxCertificatePassword_Desc";
                public const string MicrosoftGraphPfxCertificatePassword_Name = "Configuration.MicrosoftGraphPfxCertificatePassword_Name";
                public const string MicrosoftGraphPfxCertificatePath_Desc = "Configuration.MicrosoftGraphPfxCertificatePath_Desc";
                public const string MicrosoftGraphPfxCertificatePath_Desc_API = "Configuration.MicrosoftGraphPfxCertificatePath_Desc_API";
                public const string MicrosoftGraphPfxCertificatePath_Name = "Configuration.MicrosoftGraphPfxCertificatePath_Name";
                public const string Microsoft_Graph_Client_Id_Desc = "Configuration.Microsoft_Graph_Client_Id_Desc";
                public const string Microsoft_Graph_Client_Id_Name = "Configuration.Microsoft_Graph_Client_Id_Name";
                public const string Microsoft_Graph_Client_Secret_Desc = "Configuration.Microsoft_Graph_Client_Secret_Desc";
                public const string Microsoft_Graph_Client_Secret_Name = "Configuration.Microsoft_Graph_Client_Secret_Name";
                public const string Microsoft_Graph_RetryCount_Desc = "Configuration.Microsoft_Graph_RetryCount_Desc";
                public const string Microsoft_Graph_RetryCount_Name = "Configuration.Microsoft_Graph_RetryCount_Name";
                public const string Microsoft_Graph_Timeout_Desc = "Configuration.Microsoft_Graph_Timeout_Desc";
                public const string Microsoft_Graph_Timeout_Name = "Configuration.Microsoft_Graph_Timeout_Name";
                public const string Office_365_Group_Email_Desc = "Configuration.Office_365_Group_Email_Desc";
                public const string Office_365_Group_Email_Name = "Configuration.Office_365_Group_Email_Name";
            }
        }
    }
}
