namespace PoweredBy.Localization.Attributes
{
    /// <summary>
    /// Localization keys of configuration settings, in the "Resource.Key" form the localization
    /// provider reads: the part before the first '_' names the resource
    /// ("Configuration_Import_X" is key "Import_X" of resource "Configuration").
    /// </summary>
    public static class LanguageKeys
    {
        public const string Configuration_Export_MaxWaitTimeExport_Desc = "Configuration.Export_MaxWaitTimeExport_Desc";
        public const string Configuration_Export_MaxWaitTimeExport_Name = "Configuration.Export_MaxWaitTimeExport_Name";
        public const string Configuration_Export_Microsoft_Graph_Page_Size_Desc = "Configuration.Export_Microsoft_Graph_Page_Size_Desc";
        public const string Configuration_Export_Microsoft_Graph_Page_Size_Name = "Configuration.Export_Microsoft_Graph_Page_Size_Name";
        public const string Configuration_Export_OfficeExchange_AnchorMailbox_Desc = "Configuration.Export_OfficeExchange_AnchorMailbox_Desc";
        public const string Configuration_Export_OfficeExchange_AnchorMailbox_Name = "Configuration.Export_OfficeExchange_AnchorMailbox_Name";
        public const string Configuration_Export_OfficeExchange_AuthenticationMethod_Desc = "Configuration.Export_OfficeExchange_AuthenticationMethod_Desc";
        public const string Configuration_Export_OfficeExchange_AuthenticationMethod_Name = "Configuration.Export_OfficeExchange_AuthenticationMethod_Name";
        public const string Configuration_Export_OfficeExchange_CredentialMethod_Desc = "Configuration.Export_OfficeExchange_CredentialMethod_Desc";
        public const string Configuration_Export_OfficeExchange_CredentialMethod_Name = "Configuration.Export_OfficeExchange_CredentialMethod_Name";
        public const string Configuration_Export_OfficeExchange_DirectEwsUrl_Desc = "Configuration.Export_OfficeExchange_DirectEwsUrl_Desc";
        public const string Configuration_Export_OfficeExchange_DirectEwsUrl_Name = "Configuration.Export_OfficeExchange_DirectEwsUrl_Name";
        public const string Configuration_Export_OfficeExchange_RetryCount_Desc = "Configuration.Export_OfficeExchange_RetryCount_Desc";
        public const string Configuration_Export_OfficeExchange_RetryCount_Name = "Configuration.Export_OfficeExchange_RetryCount_Name";
        public const string Configuration_Export_OfficeExchange_SharePoint_MySites_Url_Desc = "Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Desc";
        public const string Configuration_Export_OfficeExchange_SharePoint_MySites_Url_Name = "Configuration.Export_OfficeExchange_SharePoint_MySites_Url_Name";
        public const string Configuration_Export_OfficeExchange_Timeout_Desc = "Configuration.Export_OfficeExchange_Timeout_Desc";
        public const string Configuration_Export_OfficeExchange_Timeout_Name = "Configuration.Export_OfficeExchange_Timeout_Name";
        public const string Configuration_Export_OfficeExchange_UseLoggedInCredentials_Desc = "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc";
        public const string Configuration_Export_OfficeExchange_UseLoggedInCredentials_Name = "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name";
        public const string Configuration_Import_Exchange_CreateUsers_Desc = "Configuration.Import_Exchange_CreateUsers_Desc";
        public const string Configuration_Import_Exchange_CreateUsers_Name = "Configuration.Import_Exchange_CreateUsers_Name";
        public const string Configuration_Import_OfficeExchange_Cloud_Deployment_Desc = "Configuration.Import_OfficeExchange_Cloud_Deployment_Desc";
        public const string Configuration_Import_OfficeExchange_Cloud_Deployment_Name = "Configuration.Import_OfficeExchange_Cloud_Deployment_Name";
        public const string Configuration_Import_OfficeExchange_ConsolidatedLongPaths_Desc = "Configuration.Import_OfficeExchange_ConsolidatedLongPaths_Desc";
        public const string Configuration_Import_OfficeExchange_ConsolidatedLongPaths_Name = "Configuration.Import_OfficeExchange_ConsolidatedLongPaths_Name";
        public const string Configuration_Import_OfficeExchange_DocumentMetadata_Desc = "Configuration.Import_OfficeExchange_DocumentMetadata_Desc";
        public const string Configuration_Import_OfficeExchange_DocumentMetadata_Name = "Configuration.Import_OfficeExchange_DocumentMetadata_Name";
        public const string Configuration_Import_OfficeExchange_Exchange2007WsTimeZone_Desc = "Configuration.Import_OfficeExchange_Exchange2007WsTimeZone_Desc";
        public const string Configuration_Import_OfficeExchange_Exchange2007WsTimeZone_Name = "Configuration.Import_OfficeExchange_Exchange2007WsTimeZone_Name";
        public const string Configuration_Import_OfficeExchange_Exchange2010WsTimeZone_Desc = "Configuration.Import_OfficeExchange_Exchange2010WsTimeZone_Desc";
        public const string Configuration_Import_OfficeExchange_Exchange2010WsTimeZone_Name = "Configuration.Import_OfficeExchange_Exchange2010WsTimeZone_Name";
        public const string Configuration_Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Desc = "Configuration.Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Desc";
        public const string Configuration_Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Name = "Configuration.Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Name";
        public const string Configuration_Import_OfficeExchange_MaxMessageSize_Desc = "Configuration.Import_OfficeExchange_MaxMessageSize_Desc";
        public const string Configuration_Import_OfficeExchange_MaxMessageSize_Name = "Configuration.Import_OfficeExchange_MaxMessageSize_Name";
        public const string Configuration_Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Description = "Configuration.Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Description";
        public const string Configuration_Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Title = "Configuration.Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Title";
        public const string Configuration_Import_OfficeExchange_MigrationApiStorageRetryCount_Description = "Configuration.Import_OfficeExchange_MigrationApiStorageRetryCount_Description";
        public const string Configuration_Import_OfficeExchange_MigrationApiStorageRetryCount_Title = "Configuration.Import_OfficeExchange_MigrationApiStorageRetryCount_Title";
        public const string Configuration_Import_OfficeExchange_NestPublic_Desc = "Configuration.Import_OfficeExchange_NestPublic_Desc";
        public const string Configuration_Import_OfficeExchange_NestPublic_Name = "Configuration.Import_OfficeExchange_NestPublic_Name";
        public const string Configuration_Import_OfficeExchange_NestedPublicName_Desc = "Configuration.Import_OfficeExchange_NestedPublicName_Desc";
        public const string Configuration_Import_OfficeExchange_NestedPublicName_Name = "Configuration.Import_OfficeExchange_NestedPublicName_Name";
        public const string Configuration_Import_OfficeExchange_SharePointAdminUrl_Desc = "Configuration.Import_OfficeExchange_SharePointAdminUrl_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointAdminUrl_Name = "Configuration.Import_OfficeExchange_SharePointAdminUrl_Name";
        public const string Configuration_Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Description = "Configuration.Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Description";
        public const string Configuration_Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Title = "Configuration.Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Title";
        public const string Configuration_Import_OfficeExchange_SharePointOnlineMigrationApi_Description = "Configuration.Import_OfficeExchange_SharePointOnlineMigrationApi_Description";
        public const string Configuration_Import_OfficeExchange_SharePointOnlineMigrationApi_Title = "Configuration.Import_OfficeExchange_SharePointOnlineMigrationApi_Title";
        public const string Configuration_Import_OfficeExchange_SharePointPatchPermissions_Desc = "Configuration.Import_OfficeExchange_SharePointPatchPermissions_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointPatchPermissions_Name = "Configuration.Import_OfficeExchange_SharePointPatchPermissions_Name";
        public const string Configuration_Import_OfficeExchange_SharePointPreserveFileDates_Desc = "Configuration.Import_OfficeExchange_SharePointPreserveFileDates_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointPreserveFileDates_Name = "Configuration.Import_OfficeExchange_SharePointPreserveFileDates_Name";
        public const string Configuration_Import_OfficeExchange_SharePointProvisionOneDriveSite_Desc = "Configuration.Import_OfficeExchange_SharePointProvisionOneDriveSite_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointProvisionOneDriveSite_Name = "Configuration.Import_OfficeExchange_SharePointProvisionOneDriveSite_Name";
        public const string Configuration_Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Desc = "Configuration.Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Name = "Configuration.Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Name";
        public const string Configuration_Import_OfficeExchange_SharePointRetryCount_Desc = "Configuration.Import_OfficeExchange_SharePointRetryCount_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointRetryCount_Name = "Configuration.Import_OfficeExchange_SharePointRetryCount_Name";
        public const string Configuration_Import_OfficeExchange_SharePointTeamSiteUrl_Desc = "Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointTeamSiteUrl_Name = "Configuration.Import_OfficeExchange_SharePointTeamSiteUrl_Name";
        public const string Configuration_Import_OfficeExchange_SharePointTimeout_Desc = "Configuration.Import_OfficeExchange_SharePointTimeout_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointTimeout_Name = "Configuration.Import_OfficeExchange_SharePointTimeout_Name";
        public const string Configuration_Import_OfficeExchange_SharePointTruncateFolder_Desc = "Configuration.Import_OfficeExchange_SharePointTruncateFolder_Desc";
        public const string Configuration_Import_OfficeExchange_SharePointTruncateFolder_Name = "Configuration.Import_OfficeExchange_SharePointTruncateFolder_Name";
        public const string Configuration_Import_OfficeExchange_SharePoint_Hybrid_Desc = "Configuration.Import_OfficeExchange_SharePoint_Hybrid_Desc";
        public const string Configuration_Import_OfficeExchange_SharePoint_Hybrid_Name = "Configuration.Import_OfficeExchange_SharePoint_Hybrid_Name";
        public const string Configuration_Import_OfficeExchange_StripReceivedHeaders_Desc = "Configuration.Import_OfficeExchange_StripReceivedHeaders_Desc";
        public const string Configuration_Import_OfficeExchange_StripReceivedHeaders_Name = "Configuration.Import_OfficeExchange_StripReceivedHeaders_Name";
        public const string Configuration_Import_OfficeExchange_TrimOversizedHeaders_Desc = "Configuration.Import_OfficeExchange_TrimOversizedHeaders_Desc";
        public const string Configuration_Import_OfficeExchange_TrimOversizedHeaders_Name = "Configuration.Import_OfficeExchange_TrimOversizedHeaders_Name";
        public const string Configuration_Import_OfficeExchange_UseChunkedWebRequests_Desc = "Configuration.Import_OfficeExchange_UseChunkedWebRequests_Desc";
        public const string Configuration_Import_OfficeExchange_UseChunkedWebRequests_Name = "Configuration.Import_OfficeExchange_UseChunkedWebRequests_Name";
        public const string Configuration_Import_Office_365_Group_Timeout_Check_Desc = "Configuration.Import_Office_365_Group_Timeout_Check_Desc";
        public const string Configuration_Import_Office_365_Group_Timeout_Check_Name = "Configuration.Import_Office_365_Group_Timeout_Check_Name";
        public const string Configuration_MicrosoftGraphPfxCertificatePassword_Desc = "Configuration.MicrosoftGraphPfxCertificatePassword_Desc";
        public const string Configuration_MicrosoftGraphPfxCertificatePassword_Name = "Configuration.MicrosoftGraphPfxCertificatePassword_Name";
        public const string Configuration_MicrosoftGraphPfxCertificatePath_Desc = "Configuration.MicrosoftGraphPfxCertificatePath_Desc";
        public const string Configuration_MicrosoftGraphPfxCertificatePath_Desc_API = "Configuration.MicrosoftGraphPfxCertificatePath_Desc_API";
        public const string Configuration_MicrosoftGraphPfxCertificatePath_Name = "Configuration.MicrosoftGraphPfxCertificatePath_Name";
        public const string Configuration_Microsoft_Graph_Client_Id_Delegated_Desc = "Configuration.Microsoft_Graph_Client_Id_Delegated_Desc";
        public const string Configuration_Microsoft_Graph_Client_Id_Delegated_Name = "Configuration.Microsoft_Graph_Client_Id_Delegated_Name";
        public const string Configuration_Microsoft_Graph_Client_Id_Desc = "Configuration.Microsoft_Graph_Client_Id_Desc";
        public const string Configuration_Microsoft_Graph_Client_Id_Name = "Configuration.Microsoft_Graph_Client_Id_Name";
        public const string Configuration_Microsoft_Graph_Client_Secret_Desc = "Configuration.Microsoft_Graph_Client_Secret_Desc";
        public const string Configuration_Microsoft_Graph_Client_Secret_Name = "Configuration.Microsoft_Graph_Client_Secret_Name";
        public const string Configuration_Microsoft_Graph_RetryCount_Desc = "Configuration.Microsoft_Graph_RetryCount_Desc";
        public const string Configuration_Microsoft_Graph_RetryCount_Name = "Configuration.Microsoft_Graph_RetryCount_Name";
        public const string Configuration_Microsoft_Graph_Timeout_Desc = "Configuration.Microsoft_Graph_Timeout_Desc";
        public const string Configuration_Microsoft_Graph_Timeout_Name = "Configuration.Microsoft_Graph_Timeout_Name";
        public const string Configuration_Office365_Group_Document_Library_Name_Desc = "Configuration.Office365_Group_Document_Library_Name_Desc";
        public const string Configuration_Office365_Group_Document_Library_Name_Name = "Configuration.Office365_Group_Document_Library_Name_Name";
        public const string Configuration_OfficeAppointmentBodyType_Desc = "Configuration.OfficeAppointmentBodyType_Desc";
        public const string Configuration_OfficeAppointmentBodyType_Name = "Configuration.OfficeAppointmentBodyType_Name";
        public const string Configuration_Office_365_Group_Email_Desc = "Configuration.Office_365_Group_Email_Desc";
        public const string Configuration_Office_365_Group_Email_Name = "Configuration.Office_365_Group_Email_Name";
        public const string Configuration_Settings_Azure_Storage_Account_Key = "Configuration.Settings_Azure_Storage_Account_Key";
        public const string Configuration_Settings_Azure_Storage_Account_Key_Description = "Configuration.Settings_Azure_Storage_Account_Key_Description";
        public const string Configuration_Settings_Azure_Storage_Account_Name = "Configuration.Settings_Azure_Storage_Account_Name";
        public const string Configuration_Settings_Azure_Storage_Account_Name_Description = "Configuration.Settings_Azure_Storage_Account_Name_Description";
        public const string Configuration_SharePointDefaultDocumentLibraryName_Desc = "Configuration.SharePointDefaultDocumentLibraryName_Desc";
        public const string Configuration_SharePointDefaultDocumentLibraryName_Name = "Configuration.SharePointDefaultDocumentLibraryName_Name";
    }
}
