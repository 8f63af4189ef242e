/*
 * Builds the two backup-restore exporters by combining per-call arguments with dependencies
 * injected once at construction. Each public build method rejects null arguments, creates a fresh
 * BackupItemsProvider with a retry count of 5, calls Init on the given storage service and then
 * constructs its exporter. The document exporter also gets a document processor built from the
 * database access creator and the statistics' user id. The mail exporter gets the cloud storage
 * item exporter factory instead. Both receive the same failed item manager instance.
 */
using System;
using mireza.Common.DI.MaaS;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using System.Net.Http;
using mireza.Common;

namespace mireza.Migration.Backup.Services
{
    public sealed class BackupDependencyFactory : IBackupDependencyFactory
    {

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISecretManager _secretManager;
        private readonly IDbAccessCreator _dbAccessCreator;

        private readonly ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;

        private readonly IFailedItemManager _failedItemManager;


        /// <summary>
        /// Every dependency is required, and a null throws ArgumentNullException here, so the build
        /// methods use the fields without further checks.
        /// </summary>
        public BackupDependencyFactory(IHttpClientFactory httpClientFactory,
            ISecretManager secretManager,
            IDbAccessCreator dbAccessCreator,
            ICloudStorageItemExporterFactory cloudStorageItemExporterFactory,
            IFailedItemManager failedItemManager

            )
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _cloudStorageItemExporterFactory = cloudStorageItemExporterFactory ?? throw new ArgumentNullException(nameof(cloudStorageItemExporterFactory));
            _failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));

        }


        public IBackupRestoreDocumentExporter BuildBackupRestoreDocumentExporter(Configuration configuration,
            UserConfiguration userConfiguration,
            ICloudStorageService storageService,
            IUserStatistics userStatistics,
            IImportMonitor importMonitor
            )
        {
            // All arguments are checked before any side effect, so a null argument leaves the
            // storage service uninitialised.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));
            // Each exporter gets its own provider and therefore its own retry policy; with a retry
            // count of 5, a failing request can run up to six times in total.
            var backupProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
           
            // Init runs before the exporter is constructed, so the exporter receives storage that
            // is already initialised.
            storageService.Init();

            // The processor shares this call's statistics and monitor with the exporter it is
            // passed to.
            var documentProcessor = BuildBackupRestoreDocumentProcessor(configuration, userStatistics, importMonitor);


            return new BackupRestoreDocumentExporter(configuration, userConfiguration, userStatistics, storageService, importMonitor, backupProvider, documentProcessor, _failedItemManager);
        }

        public IBackupRestoreMailsExporter BuildBackupRestoreMailsExporter(Configuration configuration, UserConfiguration userConfiguration, ICloudStorageService storageService, IUserStatistics userStatistics, IImportMonitor importMonitor)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

            var backupProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
            
            storageService.Init();

            // Unlike the document exporter, this one receives the injected cloud storage item
            // exporter factory instead of a document processor.
            return new BackupRestoreMailsExporter(_cloudStorageItemExporterFactory, configuration, userConfiguration, userStatistics, storageService, importMonitor, backupProvider, _failedItemManager);
        }

        private IBackupRestoreDocumentProcessor BuildBackupRestoreDocumentProcessor(Configuration configuration, IUserStatistics userStatistics, IImportMonitor importMonitor)
        {
            // The user id is taken from userStatistics, so the processor works for the same user
            // whose statistics are being recorded.
            return new BackupRestoreDocumentProcessor(_dbAccessCreator, importMonitor, userStatistics, configuration, userStatistics.UserId);
        }
    }
}
