/*
 * Gives the location of a domain's migrated-item history file: a fixed file name inside the
 * statistics folder that the storage location manager returns for the import domain name.
 */
using MelveVia.Grpc.Common.Interfaces;
using System;
using System.IO;

using NLog;

using PoweredBy.Common.StorageLocationManager;
using PoweredBy.MigrationStats.Processor.Interfaces;
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationStats.Processor
{
    public class FileLocationProvider : IFileLocationProvider
    {
        private const string FILE_NAME = "MigratedItemHistory.dat";

        private static readonly Logger _logger = LogManager.GetLogger("FileLocationProvider");

        private readonly IStorageLocationManager _storageLocationManager;

        public FileLocationProvider(IStorageLocationManager storageLocationManager)
        {
            if (storageLocationManager == null)
            {
                throw new ArgumentNullException("storageLocationManager");
            }

            _storageLocationManager = storageLocationManager;
        }

        /// <summary>
        /// Only ImportDomainName is read from the parameters. The path is built on each call, and
        /// the file does not need to exist.
        /// </summary>
        public string GetFilePath(StatsProcessorParameters processorParameters)
        {
            var path = Path.Combine(_storageLocationManager.GetDomainStatisticsFolder(processorParameters.ImportDomainName), FILE_NAME);
            _logger.Debug("File {0} for Domain Migration: {1}", path, processorParameters.ImportDomainName);
            return path;
        }
    }
}
