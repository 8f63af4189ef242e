/*
 * Declares a factory that builds the document and mail exporters for a backup restore. Both
 * builders take the same five inputs: configuration, user configuration, cloud storage service,
 * user statistics and import monitor.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;

namespace mireza.Migration.Backup.Interfaces
{
    public interface IBackupDependencyFactory
    {
        IBackupRestoreDocumentExporter BuildBackupRestoreDocumentExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            ICloudStorageService storageService,
            IUserStatistics userStatistics,
            IImportMonitor importMonitor);

        /// <summary>
        /// The mail exporter built here is then driven only through its parameterless Process call.
        /// </summary>
        IBackupRestoreMailsExporter BuildBackupRestoreMailsExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            ICloudStorageService storageService,
            IUserStatistics userStatistics,
            IImportMonitor importMonitor);
    }
}
