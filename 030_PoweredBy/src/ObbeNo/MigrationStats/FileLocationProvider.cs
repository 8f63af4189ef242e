/*
 * Builds the path of a domain's binary statistics file. It asks the storage location manager for
 * that domain's statistics folder, appends a fixed file name and logs the result at debug level.
 */
using System.IO;

using MelveVia.Grpc.Common.Interfaces;

using NLog;

using PoweredBy.MigrationStats.Interfaces;

namespace PoweredBy.MigrationStats
{
    public class FileLocationProvider : IFileLocationProvider
    {
        private readonly IStorageLocationManager _storageLocationManager;

        public FileLocationProvider(IStorageLocationManager storageLocationManager)
        {
            // Rejecting null here lets GetFilePath use the manager without a check.
            if (storageLocationManager == null)
            {
                throw new System.ArgumentNullException(nameof(storageLocationManager));
            }

            _storageLocationManager = storageLocationManager;
        }

        private static readonly NLog.Logger _logger = LogManager.GetLogger("FileLocationProvider");

        public string GetFilePath(Common.Models.StatsProcessorParameters processorParameters)
        {
            // The file name is fixed, so every call with the same ImportDomainName yields the same
            // path.
            var filePath = Path.Combine(_storageLocationManager.GetDomainStatisticsFolder(processorParameters.ImportDomainName), "mig-stats2.bin");
            _logger.Debug("File path {filePath} for domain {domainName}", filePath, processorParameters.ImportDomainName);

            return filePath;
        }
    }
}
