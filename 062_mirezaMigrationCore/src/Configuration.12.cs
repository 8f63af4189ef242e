using mireza.Migration.Core.Enums;
using mireza.Common;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using mireza.Common.MigrationReadiness;
using System.Diagnostics;
using NLog.Layouts;
using NLog.Targets;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        [GlobalSetting]
        [ReportingLayout(
            name: "Application Identifier",
            category: "General Settings",
            order: 003f)]
        public string ApplicationName
        {
            get => cxt;
            set => cxt = value;
        }

        [GlobalSetting]
        public Guid CustomerId { get => cxu; set => cxu = value; }

        public string GoogleExportHttpScheme { get => cxv; set => cxv = value; }

        /// <summary>
        ///     License Domain for the Current Import platform
        /// </summary>
        public string LicenseDomain
        {
            // The checks run in order and the first match wins. A platform that matches none of
            // them falls back to GMailDomain, the same as the Google branch, so the getter never
            // returns a value from an unmatched platform.
            get
            {
                ////Find which platform import is set to and grab it
                if (PlatformVersionHelper.IsGoogleImportPlatform(this.MigrationPlatformImport))
                {
                    return GMailDomain;
                }

                if (PlatformVersionHelper.IsExchangeWSImportPlatform(this.MigrationPlatformImport))
                {
                    return ExchangeWsDomainName;
                }

                if (PlatformVersionHelper.IsCloudStorageImport(this.MigrationPlatformImport))
                {
                    return ImportDomain;
                }

                //Default to GMail
                return GMailDomain;
            }
        }

        [GlobalSetting]
        /// <summary>
        ///   Indicates that migration is going to be multi-server
        ///   and needs to work off a common bookmark store.
        /// </summary>
        public bool MultiServerMigration
        {
            get => cxw;
            set => cxw = value;
        }

        [GlobalSetting]
        [ReportingLayout(name: "Migration Type",
            category: "General Settings",
            order: 595.1f)]
        /// <summary>
        ///   How are we going to migration objects from the source platform.
        /// </summary>
        public MigrationType MigrationType
        {
            get => cxx;
            set => cxx = value;
        }

        /// <summary>
        /// True if the configuration has been loaded.
        /// </summary>
        public bool Loaded
        {
            get => cxs;
            private set => cxs = value;
        }

        [JsonIgnore] public bool Sanitize { get => cxr; set => cxr = value; }

        [JsonIgnore]
        /// <summary>
        ///   Indicates that host migration service is not used.
        ///   This configuration is being used for agent side of migration service invocation
        /// </summary>
        public bool SlaveSide { get => cxy; set => cxy = value; }

        public string OriginalConfigLocation { get => cxz; set => cxz = value; }

        /// <summary>
        /// Indicates if the agent should include progress stats in each migration update
        /// </summary>
        public bool ProgressStatsEnabled { get => this.cya; set => this.cya = value; }

        /// <summary>
        /// Returns a byte limit that depends on the import platform, checked in order: Gmail, then
        /// Vault, then any Exchange Web Services platform, then the storage default. The Gmail
        /// values work out to 200 * 1024 * 1024 / 8 = 26,214,400 bytes (25 MiB) for groups and 400
        /// * 1024 * 1024 / 8 = 52,428,800 bytes (50 MiB) otherwise. The division by 8 belongs to
        /// the value as it stands, so keep it unless the limit itself changes.
        /// </summary>
        public int GetMaxMessageSize(bool groupMigration)
        {
            // if Google V1
            if (this.MigrationPlatformImport == Core.MigrationPlatformImport.GoogleApps)
            {
                ////Historic value - not sure why (Note: No additional calculation needed)

                return groupMigration
                    ? 200 * 1024 * 1024 / 8
                    : 400 * 1024 * 1024 / 8;
            }
            else if (this.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                // 50 * 1024 * 1024 = 52,428,800 bytes. This limit applies whether or not
                // groupMigration is set.
                return 50 * 1024 * 1024; // 50MB Limit on Groups API
            }
            else if (IsExchangeWsImport())
            {
                // Any platform that PlatformVersionHelper counts as Exchange Web Services uses the
                // configured limit, so this limit can be set per migration rather than fixed here.
                return ExchangeWsMaxMessageSize;
            }
            else
            {
                ////Default is the max value our redis storage supports
                return bzh;
            }
        }

        [MigrationReadiness(message: "Settings_GoogleApointmentAttachmentSharing", settingPrefix: "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ReportingLayout(name: "Appointment Attachment Document Sharing",
            category: "Document Options - Email Attachments",
            order: 594.4f)]
        public bool GoogleApointmentAttachmentSharing
        {
            get => cwl;
            set => cwl = value;
        }
        
        /// <summary>
        /// Exchange Web Services and cloud storage imports always return true, whatever kind of
        /// item it is. For any other import platform, only appointment items follow
        /// MigrateGoogleApointmentAttachments, and every other item returns false.
        /// </summary>
        public bool MigrateAppointmentAttachments(bool isItemAppointment)
        {
            //// force sharing of all documents
            bool result = IsExchangeWsImport() || IsCloudStorageImport();

            //// if its an appointemnt or task then check?
            if (result == false && isItemAppointment)
            {
                result = MigrateGoogleApointmentAttachments;
            }

            return result;
        }

        [MigrationReadiness(message: "Settings_DocumentsStripAllWhenOversized", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Migrate all Attachments for Oversized Messages",
            category: "Document Options - Email Attachments",
            order: 119)]
        public bool DocumentsStripAllWhenOversized
        {
            get => cwm;
            set => cwm = value;
        }

        [MigrationReadiness(
            message: "Settings_DocumentsUserListLockUsers",
            settingPrefix: "Settings_Prefix_Transfer")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(name: "Drive Locks from Listed Users",
            category: "Destination Platform Migration Settings",
            order: 595.100f)]
        public bool DocumentsUserListLockUsers
        {
            get => cwn;
            set => cwn = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(name: "Initialize Spaces Import",
            category: "Destination Platform Migration Settings",
            order: 603f)]
        public bool GoogleSpacesInitializeImportModeMigration
        {
            get => cwo;
            set => cwo = value;
        }

        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout(name: "Finalize Spaces Import",
            category: "Destination Platform Migration Settings",
            order: 604f)]
        public bool GoogleSpacesFinalizeImportModeMigration
        {
            get => cwp;
            set => cwp = value;
        }

        [MigrationReadiness(message: "Settings_DocumentsThreadCount", settingPrefix: "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout(name: "Documents Thread Count",
            category: "Other Options",
            order: 596f)]
        public int DocumentsThreadCount { get => _documentThreadCount; set => _documentThreadCount = value; }

        [MigrationReadiness(message: "Settings_TeamDriveFilePermissions", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Shared Drive File Permissions",
            category: "Other Options",
            order: 596f)]
        public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions
        {
            get => _googleSharedDriveFilePermissionsModel;
            set => _googleSharedDriveFilePermissionsModel = value;
        }

        [MigrationReadiness(message: "Settings_TeamDriveFolderPermissions", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Shared Drive Folder Permissions",
            category: "Other Options",
            order: 596f)]
        public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions
        {
            get => cwr;
            set => cwr = value;
        }

        [MigrationReadiness(message: "Settings_TeamDriveDefaultOrganizers", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Shared Drive Default Organizers",
            category: "Other Options",
            order: 596f)]
        public List<string> TeamDriveDefaultOrganizers
        {
            get => cws;
            set => cws = value;
        }

        [MigrationReadiness(message: "Settings_TeamDriveDomainMigrationOperation", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Shared Drive Domain Migration Operation",
            category: "Other Options",
            order: 596f)]
        public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation
        {
            get => cwt;
            set => cwt = value;
        }

        [GlobalSetting]
        [ReportingLayout(name: "Notify Sharing Link Members",
            category: "Other Options",
            order: 596f)]
        public bool NotifySharingLinkMembers
        {
            get => cwu;
            set => cwu = value;
        }

        [MigrationReadiness(message: "Settings_RemoveTeamDriveDefaultOrganizers", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Remove Shared Drive Default Organizers",
            category: "Other Options",
            order: 596f)]
        public bool RemoveTeamDriveDefaultOrganizers
        {
            get => cwv;
            set => cwv = value;
        }

        [MigrationReadiness(message: "Settings_RePatchSharedDrivePermissions", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Re-patch existing Shared Drive permissions.",
            category: "Other Options",
            order: 596f)]
        public bool RePatchSharedDrivePermissions
        {
            get => cww;
            set => cww = value;
        }

        [MigrationReadiness(message: "Settings_MigrateTeamDriveMembers", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Migrate Shared Drive Members",
            category: "Other Options",
            order: 596f)]
        public bool MigrateTeamDriveMembers
        {
            get => cwx;
            set => cwx = value;
        }

        [MigrationReadiness(message: "Settings_MigrateExternalSharedDriveMembers", settingPrefix: "Settings_Prefix_Shared_Drive")]
        [GlobalSetting]
        [ReportingLayout(name: "Migrate External Shared Drive Members",
            category: "Other Options",
            order: 596f)]
        public bool MigrateExternalSharedDriveMembers
        {
            get => cwy;
            set => cwy = value;
        }

        [MigrationReadiness(message: "Settings_ItemExportDelay", settingPrefix: "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout(name: "Item Export Delay",
            category: "Other Options",
            order: 597f)]
        public int ItemExportDelay
        {
            get => cwz;
            set => cwz = value;
        }

        [GlobalSetting]
        public bool SendMigrationData
        {
            get => cxa;
            set => cxa = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to export all group members.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraExportAllGroupMembers", settingPrefix: "Settings_Prefix_Contact")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Migrate All Group Members",
            category: "Source Platform Migration Settings",
            order: 172)]
        public bool ZimbraExportAllGroupMembers
        {
            get => cxb;
            set => cxb = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to export incoming mail folders.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraIncomingMailFolders", settingPrefix: "Settings_Prefix_Email")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Migrate Incoming Shared Email Folders",
            category: "Source Platform Migration Settings",
            order: 174)]
        public bool ZimbraIncomingMailFolders
        {
            get => cxc;
            set => cxc = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to export incoming contact folders.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraIncomingContactFolders", settingPrefix: "Settings_Prefix_Contact")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Migrate Incoming Shared Contact Folders",
            category: "Source Platform Migration Settings",
            order: 173)]
        public bool ZimbraIncomingContactFolders
        {
            get => cxd;
            set => cxd = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to export incoming calendar folders.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraIncomingAppointmentFolders", settingPrefix: "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Migrate Incoming Shared Calendar Folders",
            category: "Source Platform Migration Settings",
            order: 175)]
        public bool ZimbraIncomingAppointmentFolders
        {
            get => cxe;
            set => cxe = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to export incoming task folders.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraIncomingTaskFolders", settingPrefix: "Settings_Prefix_Task")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Migrate Incoming Task Folders",
            category: "Source Platform Migration Settings",
            order: 599f)]
        public bool ZimbraIncomingTaskFolders
        {
            get => cxf;
            set => cxf = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to migrate categories.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraCategories", settingPrefix: "Settings_Prefix_Email")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Categories",
            category: "Source Platform Migration Settings",
            order: 176)]
        public bool ZimbraCategories
        {
            get => cxg;
            set => cxg = value;
        }

        /// <summary>
        ///   Zimbra setting to define the delay per item export when the source is unavailable.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraUnavailableWait", settingPrefix: "Settings_Prefix_Other")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Unavailable Wait",
            category: "Source Platform Migration Settings",
            order: 177)]
        public int ZimbraUnavailableWait
        {
            get => cxh;
            set => cxh = value;
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to use Zimbra Direct Mailbox Connection.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraDirectMailboxConnection", settingPrefix: "Settings_Prefix_Other")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Zimbra Direct Mailbox Connection",
            category: "Source Platform Migration Settings",
            order: 601)]
        public bool ZimbraDirectMailboxConnection
        {
            get => cxi;
            set => cxi = value;
        }

        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Allow Duplicate Messages",
            category: "Source Platform Migration Settings",
            order: 174)]
        public bool ZimbraAllowDuplicateMessages
        {
            get => cxj;
            set => cxj = value;
        }

        [GlobalSetting]
        public string LicenseKey
        {
            get
            {
                return bzk;
            }
            set
            {
                // Null is stored as an empty string, so readers of bzk never see null after a set.
                // A value that is set through this property always comes back as a string.
                bzk = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }

        /// <summary>
        ///   Zimbra setting to indicate if we need to use DateTime received from the SOAP API.
        /// </summary>
        [MigrationReadiness(message: "Settings_ZimbraUseSoapDate", settingPrefix: "Settings_Prefix_Email")]
        [GlobalSetting]
        [Zimbra]
        [ReportingLayout(name: "Zimbra Use Soap Date",
            category: "Source Platform Migration Settings",
            order: 602)]
        public bool ZimbraUseSoapDate
        {
            get => cxk;
            set => cxk = value;
        }

        [GlobalSetting]
        [ReportingLayout(name: "Migration History Storage",
            category: "General Settings",
            order: 009f)]
        public DatabasePlatform MigrationHistoryLocation
        {
            get
            {
                return cxl;
            }
            set
            {
                cxl = value;
            }
        }

        [MigrationReadiness(message: "Settings_MigrationHistoryInterval", settingPrefix: "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout(name: "Migration History Interval",
            category: "General Settings",
            order: 010f)]
        public int MigrationHistoryInterval
        {
            get => cxm;
            set => cxm = value;
        }

        [MigrationReadiness(message: "Settings_MigrationPerformanceStatsInterval", settingPrefix: "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout(name: "Migration Performance Interval",
            category: "General Settings",
            order: 011f)]
        public int MigrationPerformanceStatsInterval { get => cxn; set => cxn = value; }

        [GlobalSetting]
        public mireza.Common.ContentStreamType ContentStreamType
        {
            get => _contentStreamType;
            set => _contentStreamType = value;
        }

        [MigrationReadiness(message: "Settings_ExcludeEmailHeaderRegex", settingPrefix: "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout(name: "Exclude Email Header Matches",
            category: "Email Options",
            order: 598f)]
        public List<NameValueStringPair> ExcludeEmailHeaderRegex { get => cxp; set => cxp = value; }

        [GlobalSetting]
        public DistributedLockType DistributedLockType
        {
            get => _distributedLockType;
            set => _distributedLockType = value;
        }

        [MigrationReadiness(message: "Settings_Cache_Users_Groups", settingPrefix: "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout(name: "Cache Users/Groups",
            category: "General Settings",
            order: 12f)]
        public bool CacheUsersAndGroups
        {
            get => clw;
            set => clw = value;
        }

        public bool IsCloudStorageImport()
        {
            return ((this.MigrationPlatformImport == MigrationPlatformImport.AzureStorage
                || this.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage
                || this.MigrationPlatformImport == MigrationPlatformImport.AmazonStorage));
        }

        /// <summary>
        /// This check covers only the non-backup storage exports. The Backup variants of Google
        /// Cloud Storage and Amazon storage are not counted here.
        /// </summary>
        public bool IsCloudStorageExport()
        {
            return MigrationPlatform == MigrationPlatformExport.AzureStorage
                || MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage
                || MigrationPlatform == MigrationPlatformExport.AmazonStorage;
        }
        /// <summary>
        /// Only the two backup export platforms map to a bucket name. Every other platform,
        /// including the non-backup storage exports, returns an empty string rather than null.
        /// </summary>
        public string GetBackupCloudStorageExportBucketName()
        {
            switch (MigrationPlatform)
            {
                case MigrationPlatformExport.BackupGoogleCloudStorage:
                    return this.GoogleCloudStorageBucketNameExport;
                case MigrationPlatformExport.BackupAmazonStorage:
                    return this.AmazonStorageBucketNameExport;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        ///   Checks if the current migration is exchange related migration with ews endpoint.
        /// </summary>
        /// <returns>true if exchange ews endpoint specific data needs to be validated</returns>
        public bool IsExchangeWsImport()
        {
            return PlatformVersionHelper.IsExchangeWSImportPlatform(this.MigrationPlatformImport);
        }

        /// <summary>
        /// All four conditions must hold: an Office 365 import, modern authentication, a Graph
        /// client id and a certificate path. If either string is null or empty, the result is false
        /// even when modern authentication is set.
        /// </summary>
        public bool IsOffice365GroupImport()
        {
            return this.MigrationPlatformImport == MigrationPlatformImport.Office365
                && ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern
                && !String.IsNullOrEmpty(this.MicrosoftGraphClientId)
                && !String.IsNullOrEmpty(this.MicrosoftGraphPfxCertificatePath);
        }

        /// <summary>
        /// This mirrors IsOffice365GroupImport but reads the export-side settings, so the import
        /// and export sides are checked independently.
        /// </summary>
        public bool IsOffice365GroupExport()
        {
            return MigrationPlatform == MigrationPlatformExport.Office365
                && ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern
                && !String.IsNullOrEmpty(this.MicrosoftGraphClientIdExport)
                && !String.IsNullOrEmpty(this.MicrosoftGraphPfxCertificatePathExport);
        }

        public bool IsModernAuthenticationImport()
        {
            return ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern
                && (this.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive
                || this.MigrationPlatformImport == MigrationPlatformImport.Office365);
        }

        public bool IsModernAuthenticationExport()
        {
            return ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern
                && (MigrationPlatform == MigrationPlatformExport.ExchangeOnlineArchive
                || MigrationPlatform == MigrationPlatformExport.Office365);
        }

        public bool IsExchangeWsExport()
        {
            return PlatformVersionHelper.IsExchangeWSExportPlatform(this.MigrationPlatform);
        }

        public bool IsExchangeOnline(bool isImport)
        {
            if (isImport)
            {
                return IsExchangeOnlineImport(this.MigrationPlatformImport);
            }
            else
            {
                return IsExchangeOnlineExport(this.MigrationPlatform);
            }
        }

        public bool IsSharePointOnPremise(bool isExport = true)
        {
            return IsSharePointOnPremise(this.MigrationPlatform, isExport);
        }

        /// <summary>
        /// When isExport is false the result is always false, whatever the platform. Only
        /// SharePoint 2013 and 2016 count as on-premise here.
        /// </summary>
        public static bool IsSharePointOnPremise(MigrationPlatformExport platform, bool isExport = true)
        {
            return isExport
                && (platform.Equals(MigrationPlatformExport.SharePoint2013)
                || platform.Equals(MigrationPlatformExport.SharePoint2016));
        }

        public static bool IsExchangeOnlineExport(MigrationPlatformExport platform)
        {
            return platform.Equals(MigrationPlatformExport.Office365) || platform.Equals(MigrationPlatformExport.ExchangeOnlineArchive);
        }

        public static bool IsExchangeOnlineImport(MigrationPlatformImport platform)
        {
            return platform.Equals(MigrationPlatformImport.Office365) || platform.Equals(MigrationPlatformImport.ExchangeOnlineArchive);
        }

        public bool IsSharePointSharingEnabled()
        {
            return this.MigrationPlatform == MigrationPlatformExport.Office365
                && this.SharePointDocumentSharingType != DocumentEmailSharingType.NoChanges;
        }

        public bool IsGoogleToExchangeOnlineArchive()
        {
            return (this.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                  this.MigrationPlatform == MigrationPlatformExport.GoogleVault) &&
                  this.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// This is true if either the initialize step or the finalize step is enabled, so each step
        /// can run on its own.
        /// </summary>
        public bool IsTeamsToSpacesImport() => GoogleSpacesInitializeImportModeMigration || GoogleSpacesFinalizeImportModeMigration;

        public bool IsOfficeToExchangeOnlineArchive()
        {
            return this.MigrationPlatform == MigrationPlatformExport.Office365 &&
                  this.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// Initialize and Configure the Logging Instance for the given customer and application
        /// </summary>
        public void InitializeLogger(string appFolder = null)
        {
            // The order of the steps below matters. The NLog context and levels are set first,
            // then the file path, and serialization is registered before ReconfigExistingLoggers.
            // This lets loggers that already exist pick up every change.
            var c = LogManager.Configuration;

            NLogContext.Set(CustomerId, ApplicationName, this.ConfigurationName, this.LastMigrationStartTime);

            // Only rules named "configured" take the trace level from these settings. All other
            // rules keep the levels set in the NLog configuration.
            foreach (LoggingRule rule in c.LoggingRules
                        .Where(x => x.RuleName == "configured"))
            {
                this.ApplyLoggingLevel(rule);
            }

            ////Get the Application folder path and add backslash
            if (!MultiServerMigration)
            {
                // When appFolder is null, the folder comes from StorageContext for this
                // application. A separator is appended if it is missing, so the log path becomes
                // the folder followed by "<ApplicationName>.log".
                string applicationFolder =
                    appFolder
                    ?? StorageContext.GetApplicationFolder(this.ApplicationName);

                if (!applicationFolder.EndsWith(Path.DirectorySeparatorChar))
                {
                    applicationFolder += Path.DirectorySeparatorChar;
                }

                FileTarget fileTarget =
                    c.FindTargetByName<FileTarget>("default");

                // If no file target is named "default", the log path is left unchanged and no
                // error is raised.
                if (fileTarget != null)
                {
                    fileTarget.FileName =
                        $"{applicationFolder}{this.ApplicationName}.log";
                }
            }

            var valueFormatter =
                ConfigurationItemFactory.Default.ValueFormatter;

            var exceptionFormatter =
                new RFC5424StructuredLayout.ExceptionAttributesValueFormatter(valueFormatter);
            // Exceptions are logged through the structured formatter without their stack traces.
            exceptionFormatter.IncludeStackTrace = false;

            NLog.LogManager.Setup()
                .SetupSerialization(s =>
                {
                    s.RegisterJsonConverter(new RFC5424StructuredLayout.JsonSerializer());
                    s.RegisterValueFormatter(exceptionFormatter);
                });

            // Without this call, loggers created before this method would keep their old rules and
            // levels.
            NLog.LogManager.ReconfigExistingLoggers();
        }

        public void ApplyLoggingLevel(LoggingRule rule)
        {
            NLog.LogLevel level =
                NLog.LogLevel.Off;

            // A TraceLevel that is not in the map leaves the level at Off. Off ranks above Fatal,
            // so the loop below disables every level from Trace to Fatal.
            if (bzf.ContainsKey(TraceLevel))
            {
                level = bzf[TraceLevel];
            }

            var ordinalMinimum = NLog.LogLevel.Trace.Ordinal;
            var ordinalMaximum = NLog.LogLevel.Fatal.Ordinal;

            // Every level below the chosen one is disabled and every level from it upward is
            // enabled. For example, with Info, Trace and Debug are turned off and Info through
            // Fatal are turned on.
            for (int i = ordinalMinimum; i <= ordinalMaximum; i++)
            {
                var tmp = NLog.LogLevel.FromOrdinal(i);
                if (i < level.Ordinal)
                {
                    rule
                        .DisableLoggingForLevel(tmp);
                }
                else
                {
                    rule
                        .EnableLoggingForLevel(tmp);
                }
            }
        }

        /// <summary>
        /// Save the Current Configuration instance to the filename
        /// </summary>
        /// <param name="fileName">Filename where the instance is written to</param>
        public void Save(string fileName)
        {
            // backupFilename stays null when the file did not exist or the backup failed. In that
            // case the restore step below has nothing to copy back.
            string backupFilename = null;
            try
            {
                if (File.Exists(fileName))
                {
                    string tempFolder = StorageContext.GetTempFolder(this.ApplicationName);
                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }
                    backupFilename = StorageContext.GetTempFileName(this.ApplicationName);
                    File.Copy(fileName, backupFilename, true);
                }
            }
            catch (Exception) { }
            try
            {
                // File.Create truncates the existing file. That is why the copy above is taken
                // before this step.
                using (var configFile = File.Create(fileName))
                {
                    this.Save(configFile);
                }
            }
            catch
            {
                // If the write fails, the previous file is copied back over the truncated one. The
                // original exception is then rethrown, and any error from the restore itself is
                // ignored.
                try
                {
                    if ((backupFilename != null) && File.Exists(backupFilename))
                    {
                        System.IO.File.Copy(backupFilename, fileName, true);
                    }
                }
                catch (Exception)
                {
                    ////We might have tried to delete and then crashed
                    ////this means it's gone and we can ignore this
                }
                throw;
            }
        }

        /// <summary>
        /// Save the Current Configuration instance to the stream
        /// </summary>
        /// <param name="stream">Stream where the instance is written to</param>
        public void Save(Stream stream)
        {
            try
            {
                // SaveXml also sets Loaded, initializes the storage context and applies the proxy.
                // Any failure from it arrives here as a ConfigurationException, which is wrapped
                // again with the same message prefix.
                this.SaveXml(stream);

                Loaded = true;

                this.InitStorageContext();

                WebRequestHelper.SetDefaultWebProxy(this);
            }
            catch (Exception e)
            {
                // Only the message of the caught exception is kept, not the exception itself.
                throw new ConfigurationException(String.Format("Unable to write configuration: {0}", e.Message));
            }
        }

        public void SaveXml(Stream stream)
        {
            var writerSettings = new XmlWriterSettings()
            {
                Indent = true,
                NewLineOnAttributes = true,
                CloseOutput = false,
                Encoding = Encoding.UTF8
            };
            try
            {
                using (var writer = XmlWriter.Create(stream, writerSettings))
                {
                    this.WriteXml(writer);

                    writer.Flush();
                }

                // A successful save also marks the instance as loaded. The in-memory settings now
                // match what was written.
                Loaded = true;

                this.InitStorageContext();

                WebRequestHelper.SetDefaultWebProxy(this);
            }
            catch (Exception e)
            {
                // The failure is logged before it is wrapped, so the original exception and its
                // stack trace appear in the log.
                byz.Error(e);
                throw new ConfigurationException(String.Format("Unable to write configuration: {0}", e.Message));
            }
        }

        /// <summary>
        /// Load the Configuration instance from a instance xml stored in a filename
        /// </summary>
        /// <param name="fileName">Configuration File to load from</param>
        /// <param name="initialiseLogger">Set to true if the Logger instance should be initialised</param>
        /// <param name="slaveSide">
        ///   Set to true if we are planning for slave side operations.
        ///   This instance of configuration should not be used for central operations.
        /// </param>
        /// <param name="enableTrace">Gets the debug level to Trace and logs it to the current target system.</param>
        /// <exception cref="ConfigurationException">Thrown when the configuration is invalid.</exception>
        public virtual void Load(string fileName, bool initialiseLogger = true, bool slaveSide = true, bool enableTrace = false)
        {
            // The file stays open only while it is being read, and it is closed even when loading
            // fails.
            using (var sr = File.OpenRead(fileName))
            {
                this.LoadXml(sr, initialiseLogger, slaveSide, enableTrace);
            }
        }

        public void LoadXml(Stream stream, bool initialiseLogger = true, bool slaveSide = true, bool enableTrace = false)
        {
            // Any document that contains a DTD is rejected and surfaces as a
            // ConfigurationException.
            var xmlSettings = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit
            };

            try
            {
                using (var reader = XmlReader.Create(stream, xmlSettings))
                {
                    this.ReadXml(reader);
                }
                //// Check to see if trace is enabled to stream to console/log
                if (enableTrace)
                {
                    // This runs after ReadXml, so enableTrace overrides the trace level stored in
                    // the file. It also comes before InitializeLogger, so the logger starts at
                    // Trace.
                    TraceLevel = DebugLevel.Trace;
                }

                // The storage context must be set up before InitializeLogger, because the log
                // folder is resolved through StorageContext when no folder is passed in.
                this.InitStorageContext();

                WebRequestHelper.SetSSLValidation(this);

                WebRequestHelper.SetDefaultWebProxy(this);

                if (initialiseLogger)
                {
                    this.InitializeLogger();
                }

                // SlaveSide is set only after everything above has succeeded. If loading fails
                // partway, it keeps its earlier value.
                SlaveSide = slaveSide;
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, unlike in the Save
                // methods.
                throw new ConfigurationException("Unable to load configuration: " + e.Message, e);
            }

            // VerifyMigrationSettings runs outside the try, so its exceptions reach the caller
            // without being wrapped. Loaded becomes true only if that verification passes.
            VerifyMigrationSettings();
            Loaded = true;
        }
    }
}
