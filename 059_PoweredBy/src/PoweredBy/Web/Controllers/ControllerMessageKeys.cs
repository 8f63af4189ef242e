namespace PoweredBy.Web.Controllers
{
    // Keys and texts of the portal controllers' audit entries, notifications and log lines, under the
    // class names the controllers read them by. A key that the localization tables lack is shown as
    // given, so the *_EmbeddedResources texts are plain English.
    internal static class AuditConstants
    {
        public const string AddConnectionContext = "AddConnection";
        public const string ClearConnectionDropboxTokenContext = "ClearConnectionDropboxToken";
        public const string CreateConnectionContext = "CreateConnection";
        public const string DeleteConnectionContext = "DeleteConnection";
        public const string ExportConnectionContext = "ExportConnection";
        public const string GetBatchConfigsForConnectionContext = "GetBatchConfigsForConnection";
        public const string GetPlatformListContext = "GetPlatformList";
        public const string UpdateConnectionContext = "UpdateConnection";
    }

    internal static class AuditKeyTypeConstants
    {
        public const string Connection = "Connection";
    }

    internal static class AuditMessageConstants
    {
        public const string PostConnectionAction = "Audit_Post_Connection_Action";
    }

    internal static class AuditMessageKeys
    {
        public const string Generic_Error = "Generic_Error";
        public const string Office_Delegated_OAuth2_Failed = "Office_Delegated_OAuth2_Failed";
        public const string Office_Delegated_OAuth2_Generic_Error = "Office_Delegated_OAuth2_Generic_Error";
        public const string Office_Delegated_OAuth2_Success = "Office_Delegated_OAuth2_Success";
    }

    internal static class AuditMessages
    {
        public const string UnknownError = "UnknownError";
    }

    internal static class AuditMessages_EmbeddedResources
    {
        public const string Err_Add_Project_To_Archive_Failed = "Add project to archive failed";
        public const string Err_Export_User_List_Failed = "Export user list failed";
        public const string Err_Get_Imap_Folders_Failed = "Get imap folders failed";
        public const string Err_Permanently_Delete_Project_From_Archive = "Permanently delete project from archive";
        public const string Err_Restore_Project_From_Archive_Failed = "Restore project from archive failed";
        public const string I_Project_Permanently_Deleted_From_Archive = "Project permanently deleted from archive";
    }

    internal static class CommonMessageKeys
    {
        public const string MessageMissingConfigurationParams = "MessageMissingConfigurationParams";
        public const string MessageOfficeCoExistenceProcessStartFailed = "MessageOfficeCoExistenceProcessStartFailed";
        public const string MessageOfficeCoExistenceProcessStarted = "MessageOfficeCoExistenceProcessStarted";
        public const string MessageOfficeCoExistenceProcessStopped = "MessageOfficeCoExistenceProcessStopped";
        public const string MessageOfficeUtilsMigrationFolder = "MessageOfficeUtilsMigrationFolder";
        public const string OfficeCoExistenceMessageCleanupNoContact = "OfficeCoExistenceMessageCleanupNoContact";
        public const string OfficeCoExistenceMessageNoSyncUser = "OfficeCoExistenceMessageNoSyncUser";
        public const string OfficeCoExistenceMessageStartCleanupContacts = "OfficeCoExistenceMessageStartCleanupContacts";
        public const string OfficeCoExistenceTitleStartCleanupContacts = "OfficeCoExistenceTitleStartCleanupContacts";
        public const string TitleOfficeCoExistenceMigrationInProgress = "TitleOfficeCoExistenceMigrationInProgress";
        public const string TitleOfficeCoExistenceProcessStartFailed = "TitleOfficeCoExistenceProcessStartFailed";
        public const string TitleOfficeCoExistenceProcessStarted = "TitleOfficeCoExistenceProcessStarted";
        public const string TitleOfficeCoExistenceProcessStopped = "TitleOfficeCoExistenceProcessStopped";
        public const string TitleOfficeCoExistenceStartProcessFailed = "TitleOfficeCoExistenceStartProcessFailed";
    }

    internal static class LocalizationConstants
    {
        public const string ERROR_OCCURRED = "ERROR_OCCURRED";
        public const string LICENCE_CLOSE_TO_EXCEEDING_DES = "LICENCE_CLOSE_TO_EXCEEDING_DES";
        public const string LICENCE_CLOSE_TO_EXCEEDING_TITLE = "LICENCE_CLOSE_TO_EXCEEDING_TITLE";
        public const string LICENSE_INFORATION = "LICENSE_INFORATION";
        public const string LICENSE_KEY_IS_UNDEFINED = "LICENSE_KEY_IS_UNDEFINED";
        public const string PLATFORM_UNKNOWN = "PLATFORM_UNKNOWN";
        public const string UNDEFINED_LICENSE = "UNDEFINED_LICENSE";
    }

    internal static class LocalizationResources
    {
        internal static class Informational
        {
            public const string AfterCompleteOf = "Informational.AfterCompleteOf";
            public const string AtPercentageOf = "Informational.AtPercentageOf";
            public const string DailyRepetition = "Informational.DailyRepetition";
            public const string HourlyRepetition = "Informational.HourlyRepetition";
            public const string MonthlyRepetition = "Informational.MonthlyRepetition";
            public const string WeeklyRepetition = "Informational.WeeklyRepetition";
        }
        internal static class Notification
        {
            public const string ProjectReport_SendEmailSuccess = "Notification.ProjectReport_SendEmailSuccess";
        }
        internal static class Validation
        {
            public const string MicrosoftEntra_DelegatedAdminNotGranted = "Validation.MicrosoftEntra_DelegatedAdminNotGranted";
        }
    }

    internal static class NotificationMessages_EmbeddedResources
    {
        public const string Anti_Forgery_Token_Validation_Error_Message = "Anti forgery token validation error message";
        public const string E_Change_Project_Status_Is_Running_Scans_Message = "Change project status is running scans message";
        public const string E_Change_Project_Status_Is_Scheduled_Scans_Message = "Change project status is scheduled scans message";
        public const string E_Generic_Error_Title = "Generic error title";
        public const string E_Project_With_Domain_Marked_For_Removal_Message = "Project with domain marked for removal message";
        public const string E_Project_With_Id_Is_In_Archived_Message = "Project with id is in archived message";
        public const string E_Project_With_Id_Not_Exists_Message = "Project with id not exists message";
        public const string Error_Get_Imap_Folders_Message = "Error get imap folders message";
        public const string I_Configuration_Name = "Configuration name";
        public const string I_Connection = "Connection";
        public const string I_Project_Status_Changed_To_Archived_Message = "Project status changed to archived message";
        public const string I_Project_Status_Changed_To_Archived_Title = "Project status changed to archived title";
        public const string I_Project_Status_Changed_To_Default_Message = "Project status changed to default message";
        public const string I_Project_Status_Changed_To_Default_Title = "Project status changed to default title";
        public const string I_Project_Status_Changed_To_Delete_Message = "Project status changed to delete message";
        public const string I_Project_Status_Changed_To_Delete_Title = "Project status changed to delete title";
        public const string TestImapConnection_Error_Message = "Test imap connection error message";
        public const string TestImapConnection_Error_Title = "Test imap connection error title";
        public const string TestImapConnection_Success_Message = "Test imap connection success message";
        public const string TestImapConnection_Success_Title = "Test imap connection success title";
    }

    internal static class PowerByLogMessages
    {
        internal static class Errors
        {
            public const string OfficeCoExistenceCleanupContacts = "Office co existence cleanup contacts failed";
            public const string OfficeCoExistenceCleanupContactsServiceCommunication = "Office co existence cleanup contacts service communication failed";
            public const string OfficeCoExistenceGetState = "Office co existence get state failed";
            public const string OfficeCoExistenceStart = "Office co existence start failed";
            public const string OfficeCoExistenceStartServiceCommunication = "Office co existence start service communication failed";
            public const string OfficeCoExistenceStop = "Office co existence stop failed";
            public const string OfficeCoExistenceStopServiceCommunication = "Office co existence stop service communication failed";
            public const string OfficeExportSave = "Office export save failed";
        }
        internal static class LoggerNames
        {
            public const string OfficeCoExistence = "OfficeCoExistence";
            public const string OfficeExportController = "OfficeExportController";
        }
        internal static class OfficeCoExistence
        {
            public const string MigrationInProgress = "Migration in progress";
        }
    }
}

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Addresses and names the portal controllers use: Microsoft's public endpoints of the US
    /// government clouds (GCC High for the "Plan01Gov" plan, DoD for O5 GCC), the path of the
    /// portal page that takes the sign-in redirect, and the portal's public client id for the
    /// express consent, read from the appSettings key of the same name (no built-in value).
    /// </summary>
    internal static class WebConstants
    {
        public const string Plan01GovAutoDiscoveryUrl = "https://autodiscover-s.office365.us/autodiscover/autodiscover.svc";
        public const string Plan01GovDirectEwsUrl = "https://outlook.office365.us/EWS/Exchange.asmx";
        public const string O5GccDirectEwsUrl = "https://webmail.apps.mil/EWS/Exchange.asmx";
        public const string BaseUrlSeparator = "://";
        public const string MigrationRedirectUrl = "/Migration/Redirect";
        public const string AzureAdCertificateAppName = "PoweredBy-{0}";
        public static readonly string ExpressConsent_ClientId = System.Configuration.ConfigurationManager.AppSettings["ExpressConsent_ClientId"];
    }
}

namespace PoweredBy.Web.Controllers
{
    // Names of the Configuration properties under which the Google settings pages store their key
    // files (the stored file's name is the property it is written back to, see
    // ConfigurationFilesManager): cloud storage export / import and Google Workspace export / import.
    internal static class GoogleMigrationDetailsKlass
    {
        public const string PrShFS = "GoogleCloudStoragePrivateKeyPathExport";
        public const string PubShFS = "GoogleCloudStorageDecryptionKeyPathExport";
    }

    internal static class GoogleMigrationDetailsKle
    {
        public const string PrShFS = "GoogleCloudStoragePrivateKeyPathImport";
        public const string PubShFS = "GoogleCloudStorageEncryptionKeyPathImport";
    }

    internal static class GoogleWorkspaceKlass
    {
        public const string PrShFS = "ExportGoogleCertificatePath";
    }

    internal static class GoogleWorkspaceImportKlass
    {
        public const string PrShFS = "ImportGoogleCertificatePath";
    }
}

namespace PoweredBy.Web.Controllers
{
    internal static class loc_ApplicationServerMessageKeys
    {
        public const string Audit_ConnectionSettingsLoadFailed = "Audit_ConnectionSettingsLoadFailed";
        public const string Audit_SavingSettingsFailed = "Audit_SavingSettingsFailed";
    }
}

namespace PoweredBy.Web.Controllers
{
    internal static class UrlsHelper
    {
        // Path of ConnectionsOfficeDelegatedAdController.CallBack, the redirect target of the
        // Microsoft sign-in of a delegated Office connection (appended to scheme://host).
        public const string OfficeOAuth2CallBack = "/api/ConnectionsOfficeDelegatedAd/CallBack";
    }
}

namespace PoweredBy.Web.Controllers
{
    // Debug log lines of the project archive actions ({0}, {1}: the values the callers pass).
    internal static class AuthProvider_EmbeddedResources
    {
        public const string E_Delete_Project_By_Id = "{0}: delete project {1}";
    }

    internal static class LoggingMessages_EmbeddedResources
    {
        public const string E_Debug_Migration_CloudServerID = "PermanentlyDeleteProjectFromArchive";
    }

    internal static class ProjectsService_EmbeddedResources
    {
        public const string I_Call_Grpc_Delete_Archived_Project__Info_Message = "Calling the tools service {0} for project {1}";
        public const string I_Call_Grpc_Delete_Archived_Project_Method_Name = "DeleteArchivedProject";
    }

    internal static class SignalRHub_EmbeddedResources
    {
        public const string I_Send_SignalR_Notification__Project_Deleted_Message = "Sending the project deleted event for project {0} (configuration {1})";
    }
}

namespace PoweredBy.Web.Controllers
{
    // Notification keys and texts of the readiness scan page.
    internal static class NotificationConstants
    {
        public const string MigrationReadinessScanJobStartedTitle = "MigrationReadiness.ScanJobStarted_Title";
        public const string MigrationReadinessScanJobStarted = "MigrationReadiness.ScanJobStarted_Message";
        public const string MigrationReadinessCancelInitiatedTitle = "MigrationReadiness.CancelInitiated_Title";
        public const string MigrationReadinessCancelInitiated = "MigrationReadiness.CancelInitiated_Message";
    }

    internal static class StringConstants
    {
        public const string MigrationReadinessScanAlreadyRunningText = "A migration readiness scan is already running for configuration {0}.";
    }
}
