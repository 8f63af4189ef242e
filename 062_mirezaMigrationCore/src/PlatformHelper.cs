/*
 * Answers yes/no questions about a migration's export and import platforms, its configuration and
 * its user entries. Each method is a static predicate over enum values and flags; the only shared
 * field is the logger. ShouldInitialiseSharePoint combines the most conditions and also returns
 * two of its intermediate flags through out parameters.
 */
using System;
using System.Linq;
using NLog;
using Pri.LongPath;
using mireza.Common;


namespace mireza.Migration.Core
{
    public static class PlatformHelper
    {
        private static readonly Logger _log = LogManager.GetLogger("PlatformHelper");

        /// <summary>
        /// Tests the pointer size of the running process, not of the operating system.
        /// </summary>
        public static bool ExecutingAs64Bit()
        {
            return IntPtr.Size == 8;
        }

        public static bool ExecutingAs32Bit()
        {
            return IntPtr.Size == 4;
        }

        /// <summary>
        /// True for the GroupWise export platforms 6.5 through 2014, the GroupWise system address
        /// book and Lotus Notes; any other export platform gives false.
        /// </summary>
        public static Boolean Requires32BitOperatingSystem(MigrationPlatformExport platform)
        {
            return (platform == MigrationPlatformExport.GroupWise65
                || platform == MigrationPlatformExport.GroupWise70
                || platform == MigrationPlatformExport.GroupWise80
                || platform == MigrationPlatformExport.GroupWise2014
                || platform == MigrationPlatformExport.GroupWiseSystemAddressBook
                || platform == MigrationPlatformExport.LotusNotes);
        }

        public static bool IsOffice365ExchangeOnlineArchiveImport(MigrationPlatformImport migrationPlatformImport)
        {
            return migrationPlatformImport == MigrationPlatformImport.Office365 || migrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        public static bool IsOffice365ExchangeOnlineArchiveExport(MigrationPlatformExport migrationPlatformExport)
        {
            return migrationPlatformExport == MigrationPlatformExport.Office365 || migrationPlatformExport == MigrationPlatformExport.ExchangeOnlineArchive;
        }

        public static bool IsGoogleImport(MigrationPlatformImport importPlatform)
        {
            return importPlatform == MigrationPlatformImport.GoogleApps;
        }

        public static bool IsGoogleExport(MigrationPlatformExport exportPlatform)
        {
            return exportPlatform == MigrationPlatformExport.GoogleAppsMigration;
        }

        /// <summary>
        /// Delegates entirely to the configuration's Exchange web-services import check.
        /// </summary>
        public static bool DocumentForwardSlashNotSupported(Configuration configuration)
        {
            return configuration.IsExchangeWsImport();
        }
        /// <summary>
        /// Only Google Drive shortcut files are checked; any other MIME type counts as supported.
        /// Shortcuts are unsupported in deprovisioning mode. Otherwise they are supported only when
        /// exporting from GoogleAppsMigration into Google Cloud Storage, Azure Storage or Amazon
        /// storage.
        /// </summary>
        public static bool ShortcutFileMigrationNotSupported(string mimeType, Configuration configuration)
        {
            if (mimeType != "application/vnd.google-apps.shortcut") return false;
            if (configuration.IsDeprovisioningMode) return true;
            return configuration.MigrationPlatform != MigrationPlatformExport.GoogleAppsMigration ||
                           !(configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage ||
                           configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage ||
                           configuration.MigrationPlatformImport == MigrationPlatformImport.AmazonStorage);
        }
        /// <summary>
        /// Every import platform except GoogleVault allows resources.
        /// </summary>
        public static bool IsResourceMigrationAllowed(MigrationPlatformImport migrationPlatformImport)
        {
            return migrationPlatformImport != MigrationPlatformImport.GoogleVault;
        }

        /// <summary>
        /// The export check also counts the backup variants of Google Cloud and Amazon storage,
        /// which the import check below does not list.
        /// </summary>
        public static bool IsCloudStorageExport(MigrationPlatformExport exportPlatform)
        {
            return exportPlatform == MigrationPlatformExport.AzureStorage || exportPlatform == MigrationPlatformExport.GoogleCloudStorage ||
                   exportPlatform == MigrationPlatformExport.BackupGoogleCloudStorage ||
                   exportPlatform == MigrationPlatformExport.AmazonStorage || exportPlatform == MigrationPlatformExport.BackupAmazonStorage;
        }

        public static bool IsCloudStorageImport(MigrationPlatformImport importPlatform)
        {
            return importPlatform == MigrationPlatformImport.AzureStorage || importPlatform == MigrationPlatformImport.GoogleCloudStorage ||
                   importPlatform == MigrationPlatformImport.AmazonStorage;
        }



        public static bool IsGoogleVaultExport(MigrationPlatformExport exportPlatform)
        {
            return exportPlatform == MigrationPlatformExport.GoogleVault;
        }

        /// <summary>
        /// Returns whether SharePoint should be set up for this user. Both out flags are set before
        /// any early return. isSitesMigration needs a listed export platform or on-premise
        /// SharePoint, a TeamSite user and ProcessDocuments. isGroupSharePointSite means a
        /// MicrosoftTeam or UnifiedGroup object.
        /// </summary>
        public static bool ShouldInitialiseSharePoint(Configuration configuration, UserConfiguration user, string unifiedGroupMicrosoftTeamUrl, out bool isSitesMigration, out bool isGroupSharePointSite)
        {
            isSitesMigration = (configuration.MigrationPlatform.Equals(MigrationPlatformExport.FileSystem)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dropbox)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.Box)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.Office365)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleAppsMigration)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.AzureStorage)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleCloudStorage)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleTakeout)
                                || configuration.MigrationPlatform.Equals(MigrationPlatformExport.AmazonStorage)
                                || configuration.IsSharePointOnPremise())
                               && user.ObjectType == UserType.TeamSite && user.ProcessDocuments;
            // Uses the same platform list as above plus GoogleVault, and applies to any object
            // type.
            var isFileMigration = (configuration.MigrationPlatform.Equals(MigrationPlatformExport.FileSystem)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dropbox)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.AzureStorage)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleCloudStorage)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.AmazonStorage)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleVault)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.Box)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.Office365)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleAppsMigration)
                                  || configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleTakeout)
                                   || configuration.IsSharePointOnPremise())
                                 && user.ProcessDocuments;
            // Channels count only for a MicrosoftTeam export object with channels processed and
            // messages exported as a document or an email document.
            var isTeamChannelMigration = user.ExportObjectType.Equals(UserType.MicrosoftTeam)
                                 && user.ProcessChannels && (
                                 configuration.ExportChannelMessageType.Equals(ExportChatMessage.EmailDocument) ||
                                 configuration.ExportChannelMessageType.Equals(ExportChatMessage.Document));

            // Set for any User object whose document migration type is Migrate, even when
            // ProcessDocuments is off.
            var isGoogleDriveToSharePointOrOneDrive = configuration.DocumentsMigrationType == DocumentMigrationType.Migrate && (user.ObjectType == UserType.User);
            isGroupSharePointSite = user.ObjectType == UserType.MicrosoftTeam ||
                                    user.ObjectType == UserType.UnifiedGroup;
            // A group without a site URL is refused first, whatever else is enabled.
            if (string.IsNullOrEmpty(unifiedGroupMicrosoftTeamUrl) && isGroupSharePointSite)
            {
                _log.Debug("Not initalising sharepoint unified group or teams. Url not specified.");
                return false;
            }
            // A group is also refused when none of document processing, drive migration or channel
            // migration applies.
            if (isGroupSharePointSite && !user.ProcessDocuments && !isGoogleDriveToSharePointOrOneDrive && !isTeamChannelMigration)
            {
                return false;
            }
            // Once past the two guards, a group site returns true because isGroupSharePointSite is
            // part of the OR; for example, a UnifiedGroup with a URL and ProcessDocuments gives
            // true. Object types outside these five give false.
            if (user.ObjectType == UserType.User || user.ObjectType == UserType.TeamSite ||
                user.ObjectType == UserType.TeamDrive || user.ObjectType == UserType.MicrosoftTeam ||
                user.ObjectType == UserType.UnifiedGroup)
                return isSitesMigration || isFileMigration || isGoogleDriveToSharePointOrOneDrive || isGroupSharePointSite || isTeamChannelMigration;
            return false;
        }

        /// <summary>
        /// Same test as ShouldMigrateVersions, but never true for folders.
        /// </summary>
        public static bool ShouldMigrateVersionsBatch(Configuration configuration, bool isFolder)
        {
            return (!isFolder
               && configuration.MigrationPlatform == MigrationPlatformExport.Office365
               && configuration.MigrationPlatformImport == MigrationPlatformImport.Office365
               && configuration.PreviousDocumentVersionsEnabled
               && !configuration.SharePointOnlineMigrationApiExport
               && configuration.SharePointOnlineMigrationApi);
        }
        /// <summary>
        /// Requires Office 365 on both sides, previous document versions enabled,
        /// SharePointOnlineMigrationApi on and SharePointOnlineMigrationApiExport off.
        /// </summary>
        public static bool ShouldMigrateVersions(Configuration configuration)
        {
            return (configuration.MigrationPlatform == MigrationPlatformExport.Office365
               && configuration.MigrationPlatformImport == MigrationPlatformImport.Office365
               && configuration.PreviousDocumentVersionsEnabled
               && !configuration.SharePointOnlineMigrationApiExport
               && configuration.SharePointOnlineMigrationApi);
        }

        /// <summary>
        /// Counts entries with the same ImportName, ignoring case, that are processed and keep
        /// their object type. More than one match, for example two entries that import into one
        /// name, makes this a multiple-source migration when the configuration allows it.
        /// </summary>
        public static bool IsMultipleSourceMigration(Configuration configuration, UserConfiguration user)
        {
            return configuration.IsMultipleSourceAllowed && configuration.UserConfigurations.Count(x => String.Equals(x.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase) && x.ProcessUser
               && x.ExportObjectType == x.ObjectType) > 1;
        }
        public static bool ShouldMigrateDelegates(Configuration configuration)
        {
            return configuration.MigrationPlatform == MigrationPlatformExport.Office365
               && configuration.MigrationPlatformImport == MigrationPlatformImport.Office365
               && configuration.ExchangeWsDelegates;
        }

        /// <summary>
        /// Only mail and document items have failed-item support.
        /// </summary>
        public static bool IsFailedItemTypeSupported(MessageType messageType)
        {
            return messageType == MessageType.Mail || messageType == MessageType.Document;
        }

        /// <summary>
        /// The listed export platforms fall through to true; any other value gives false.
        /// </summary>
        public static bool IsFailedItemPlatformSupported(MigrationPlatformExport exportPlatform)
        {
            switch (exportPlatform)
            {
                case MigrationPlatformExport.GoogleAppsMigration:
                case MigrationPlatformExport.Pst:
                case MigrationPlatformExport.Exchange2000:
                case MigrationPlatformExport.Exchange2003:
                case MigrationPlatformExport.Exchange2007:
                case MigrationPlatformExport.Exchange2010:
                case MigrationPlatformExport.Exchange2013:
                case MigrationPlatformExport.Exchange2016:
                case MigrationPlatformExport.Exchange2019:
                case MigrationPlatformExport.ExchangeOnlineArchive:
                case MigrationPlatformExport.Office365:
                case MigrationPlatformExport.Zimbra:
                case MigrationPlatformExport.Box:
                case MigrationPlatformExport.Dropbox:
                case MigrationPlatformExport.SharePoint2010:
                case MigrationPlatformExport.SharePoint2013:
                case MigrationPlatformExport.SharePoint2016:
                case MigrationPlatformExport.HostedExchange:
                case MigrationPlatformExport.ConsumerOutlook:
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// True only for an Office 365 export into a GoogleApps import, where a GoogleSpace object
        /// exports as a MicrosoftTeam with documents processed.
        /// </summary>
        public static bool CanMigrateGoogleSpaceDocumentsSharedDrive(UserConfiguration user, MigrationPlatformExport migrationPlatformExport, MigrationPlatformImport migrationPlatform)
        {
            Common.ThrowIf.Argument.IsNull(user, "user");
            Common.ThrowIf.Argument.IsNull(migrationPlatformExport, "MigrationPlatformExport");
            Common.ThrowIf.Argument.IsNull(migrationPlatform, "MigrationPlatformImport");
            if (migrationPlatformExport == MigrationPlatformExport.Office365 && IsGoogleImport(migrationPlatform) &&
                user.ExportObjectType == UserType.MicrosoftTeam && user.ObjectType == UserType.GoogleSpace && user.ProcessDocuments)
            {
                return true;
            }
            return false;
        }
    }
}
