/*
 * Builds the per-user exporters used to restore a backup: one for documents and one for mails.
 * Each build call first rejects null arguments. It then creates a new BackupItemsProvider over the
 * injected HTTP client factory and secret manager, and a new GoogleCloudStorageService that is
 * initialised before it is handed on. The document exporter also receives a document processor
 * that is tied to the database access creator and the statistics' user id. The mail exporter
 * instead receives the injected cloud storage item exporter factory. Nothing is cached between
 * calls, so every exporter gets its own provider and storage service instances.
 */
using System;
using System.Net.Http;
using mireza.Common;
using mireza.Common.DI.MaaS;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using mireza.Migration.Google.CloudStorage;
using mireza.Migration.Google.RestoreBackup.Interfaces;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    public class BackupDependencyFactory : IBackupDependencyFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISecretManager _secretManager;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;

        /// <summary>
        /// All four dependencies are required and are shared by every exporter this factory builds.
        /// </summary>
        public BackupDependencyFactory(
            IHttpClientFactory httpClientFactory, 
            ISecretManager secretManager, 
            IDbAccessCreator dbAccessCreator, 
            ICloudStorageItemExporterFactory cloudStorageItemExporterFactory)
        {
            _httpClientFactory = httpClientFactory
                                 ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _secretManager = secretManager
                             ?? throw new ArgumentNullException(nameof(secretManager));
            _dbAccessCreator = dbAccessCreator
                               ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _cloudStorageItemExporterFactory = cloudStorageItemExporterFactory
                                               ?? throw new ArgumentNullException(nameof(cloudStorageItemExporterFactory));
        }

        public IBackupRestoreDocumentExporter BuildBackupRestoreDocumentExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            IImportMonitor importMonitor)
        {
            ThrowIf.Argument.IsNull(configuration, nameof( configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

            // Five retries are passed explicitly, the same as the provider's default. With the
            // provider's backoff, the waits are 100, 200, 400, 800 and 1600 ms, each plus 1–99 ms
            // of jitter.
            var backupItemsProvider =
                new BackupItemsProvider(_httpClientFactory, _secretManager, 5);

            // Init runs here, before the exporter is constructed, so the exporter never sees an
            // uninitialised storage service.
            var gcsService = new GoogleCloudStorageService(configuration, true, userConfiguration, Array.Empty<StorageObjectType>());
            gcsService.Init();
            // The processor takes the same statistics and monitor objects as the exporter, so both
            // report progress and errors into the same place.
            var docProcessor = CreateDocumentProcessor(configuration, userStatistics, importMonitor);
            var exporter = new BackupRestoreDocumentExporter(
                configuration, 
                userConfiguration, 
                userStatistics, 
                gcsService,
                importMonitor, 
                backupItemsProvider,
                docProcessor
            );

            return exporter;
        }

        public IBackupRestoreMailsExporter BuildBackupRestoreMailsExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            IImportMonitor importMonitor)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

            // This is a separate provider instance from the one in the document path, with the
            // same retry count.
            var backupItemsProvider =
                new BackupItemsProvider(_httpClientFactory, _secretManager, 5);

            var gcsService = new GoogleCloudStorageService(configuration, true, userConfiguration, Array.Empty<StorageObjectType>());
            gcsService.Init();
            var exporter = new BackupRestoreMailsExporter(
                _cloudStorageItemExporterFactory, 
                configuration, 
                userConfiguration, 
                userStatistics, 
                gcsService,
                importMonitor, 
                backupItemsProvider
            );

            return exporter;
        }

        /// <summary>
        /// Reads userStatistics.UserId here. Null statistics have already been rejected by the
        /// calling build method.
        /// </summary>
        private IBackupRestoreDocumentProcessor CreateDocumentProcessor(
            Configuration configuration,
            IUserStatistics userStatistics,
            IImportMonitor importMonitor
        )
        {
            return new BackupRestoreDocumentProcessor(
                _dbAccessCreator,
                importMonitor,
                userStatistics,
                configuration,
                userStatistics.UserId
            );
        }
    }
}
