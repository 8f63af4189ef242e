/*
 * Defines a factory that builds the document and mail restore exporters for one user, each from
 * the same configuration, user configuration, statistics and import monitor.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Google.RestoreBackup.Interfaces
{
    public interface IBackupDependencyFactory
    {
        IBackupRestoreDocumentExporter BuildBackupRestoreDocumentExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, IImportMonitor importMonitor);
        IBackupRestoreMailsExporter BuildBackupRestoreMailsExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, IImportMonitor importMonitor);
    }
}
