/*
 * Factory for the OneDrive and SharePoint service objects, so callers get each one through a
 * single interface. Several creators take objects that other creators here return.
 * CreateMigrationApiExportService takes an IOneDriveCsom, CreateOneDriveImporter takes an
 * ISharePointOnlineService, and CreateOneDriveExporter takes an IOneDriveServiceReader and an
 * IExportBatchManager. A caller can therefore build those first and pass them in.
 */
using mireza.Migration.Core.Interfaces;
using mireza.Migration.SharePoint;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IOneDriveSharePointObjectFactory
    {
        IOneDriveCsom CreateOneDriveCsom();
        IOneDriveRest CreateOneDriveRest();
        /// <summary>
        /// Only userConfiguration is required. The Teams URL, the test-connection and sites flags,
        /// and the statistics default to null or false.
        /// </summary>
        ISharePointOnlineService CreateSharePointOnlineService( UserConfiguration userConfiguration, string unifiedGroupMicrosoftTeamUrl = null, bool isTestConnection = false, bool isSitesMigration = false, IUserStatistics userStatistics = null);
        IOneDriveImporter CreateOneDriveImporter(UserConfiguration user, ISharePointOnlineService sharePointOnlineService);
        IMigrationApiExportService CreateMigrationApiExportService(UserConfiguration user, IUserStatistics statistics, IOneDriveCsom oneDriveCsom, IImportMonitor importMonitor);
        /// <summary>
        /// Takes the destination URL as a string and a flag for private Teams channels, alongside
        /// the reader, batch manager and failed-item manager.
        /// </summary>
        IOneDriveExporter CreateOneDriveExporter(UserConfiguration userConfiguration, IUserStatistics userStatistics, IOneDriveServiceReader oneDriveServiceReader, IImportMonitor importMonitor,
           IExportBatchManager exportBatchManager, IFailedItemManager failedItemManager, string destinationUrl,bool isPrivateMicrosoftTeamChannel);
        ISharePointAdminService CreateOneDriveAdminService(bool forceCheckSiteGlobalAdministrator = false);
        IO365GroupImporter CreateO365GroupImporter(UserConfiguration user, IUserStatistics statistics);
        IGraphGroupService CreateGraphGroupService();
        IOneDriveConfig CreateOneDriveConfig(string domainName, string userName, bool isSitesMigration);
        IO365GroupsExporterHelper CreateO365GroupExporterHelper();
        IOneDriveServiceReader CreateOneDriveServiceReader(Configuration configuration, string importName, string userIdExport, bool forceCheckSiteGlobalAdministrator, bool isSiteMigration);
        /// <summary>
        /// Takes the package size as a long and the item count as an int.
        /// </summary>
        IExportBatchManager CreateExportBatchManager(UserConfiguration userConfiguration, long maxPackageSize, int maxPackageItems);
    }
}
