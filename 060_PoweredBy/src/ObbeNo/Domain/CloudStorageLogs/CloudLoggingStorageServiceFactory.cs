/*
 * Builds the logging storage service for one customer from that customer's LoggingLink platform
 * connection. CreateStorageService checks its dependencies and finds the first connection of that
 * type, returning null when there is none. It then loads global settings to obtain a decrypted
 * key, merges the connection into a Configuration and sets several fields for cloud logging.
 * Depending on the connection's platform, it prepares storage, folders and connection files inside
 * MutexLocker.LockAndExecute and returns an Azure or Google storage service; any other platform
 * throws ArgumentException. The two static fields are overwritten on every call, so they hold
 * whatever the latest caller passed.
 */
namespace PoweredBy.Domain.CloudStorageLogs
{
    using System;
    using System.Linq;

    using MelveVia.Grpc.Common.Interfaces;
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Google;
    using mireza.Migration.Azure;
    using mireza.Common.Utils;

    using PoweredBy.DataAccess;
    using DataAccess.Repositories.Interfaces;
    using Domain.ConfigurationManagment;
    using Domain.ConfigurationModels;
    using Domain.Interfaces;

    using NLog;
    using Microsoft.Extensions.Options;

    public static class CloudLoggingStorageServiceFactory
    {
        /// <summary>
        /// Assigned from the arguments at the start of each call. Both platform branches read
        /// platformConnectionFilesManager from this field rather than from the parameter.
        /// </summary>
        private static IStorageLocationManager storageLocationManager;
        private static IPlatformConnectionFilesManager platformConnectionFilesManager;
        private static readonly Logger Logger = LogManager.GetLogger("CloudStorageService");

        public static ILoggingStorageService CreateStorageService(
            IPlatformConnectionRepository connectionRepository,
            IConnectionConfigurationHelper connectionConfigurationHelper,
            IStorageLocationManager storageLocationManager,
            IPlatformConnectionFilesManager platformConnectionFilesManager,
            IConnectionFactory connectionFactory,
            IRetryExecuter retryExecuter,
            Guid customerId,
            IOptions<CloudStorageConfiguration> cloudStorageConfiguration)
        {
            Logger.Trace("Start loading {0}", "CloudStorageService");
            // Each dependency is checked before any database work, so a missing one fails early.
            // customerId is a value type and needs no check.
            ThrowIf.Argument.IsNull(connectionRepository, "connectionRepository can't be non-null value");
            ThrowIf.Argument.IsNull(connectionConfigurationHelper, "connectionConfigurationHelper can't be non-null value");
            ThrowIf.Argument.IsNull(storageLocationManager, "storageLocationManager can't be non-null value");
            ThrowIf.Argument.IsNull(platformConnectionFilesManager, "platformConnectionFilesManager can't be non-null value");
            ThrowIf.Argument.IsNull(connectionFactory, "DatabaseConnectionfactory can't be non-null value");
            ThrowIf.Argument.IsNull(retryExecuter, "retry executer can't be null");

            CloudLoggingStorageServiceFactory.platformConnectionFilesManager = platformConnectionFilesManager;
            CloudLoggingStorageServiceFactory.storageLocationManager = storageLocationManager;

            // The ?. keeps a null result from GetByCustomerId from throwing. FirstOrDefault takes
            // the first LoggingLink entry, so when there are several such connections only the
            // first in the repository's order is used.
            var connectionEntry = connectionRepository
                .GetByCustomerId(customerId)
                ?.FirstOrDefault(a => a.ConnectionType == PlatformConnectionType.LoggingLink);

            // No logging connection means the caller gets null rather than an exception, so
            // callers must check for null.
            if (connectionEntry == null)
            {
                return null;
            }

            // The connection's Platform is cast to a nullable destination-platform value. The
            // switch below handles only AzureStorage and GoogleCloudStorage.
            MigrationPlatformImport? destinationTestType = (MigrationPlatformImport?) connectionEntry.Platform;
            var globalSettings = new GlobalSettings(connectionFactory.ConnectionString, connectionFactory.DatabaseProvider);
            globalSettings.Load();

            // The decrypted key is passed both to MergeConnectionToConfiguration and to the file
            // synchronization in each branch.
            string key = ConfigurationPreprocessor.DecryptKey(globalSettings.Inst);
        
            Configuration configuration = connectionConfigurationHelper.MergeConnectionToConfiguration(connectionEntry.Id, key);
            // These assignments come after the merge, so they override whatever the connection
            // carried. The service always runs as multi-server under the name CloudLogging, with
            // SQLite history and the hybrid database on the factory's connection string.
            configuration.MultiServerMigration = true;
            configuration.ApplicationName = "CloudLogging";
            configuration.CustomerId = customerId;
            configuration.MigrationHistoryLocation = DatabasePlatform.SQLite;
            configuration.UseHybridDb = true;
            configuration.SqlConnectionString = connectionFactory.ConnectionString;
            configuration.DatabaseProvider = ConfigurationDatabaseProvider.GetDatabaseProvider();
            switch (destinationTestType)
            {
                case MigrationPlatformImport.AzureStorage:
                    // Both branches run their setup through LockAndExecute with the same name,
                    // CloudLoggingStorageService.
                    return MutexLocker.LockAndExecute(() =>
                    {
                        var destinationTestConnectionId = connectionEntry.Id;
                        // The order matters here. Storage is configured before the folders are
                        // created, and the connection files are synced before the service that
                        // reads this configuration is built.
                        ConfigurationUtils.ConfigureStorage(configuration, customerId, false, storageLocationManager);
                        FolderStructure.CreateRequiredFolders(configuration, false);
                        CloudLoggingStorageServiceFactory.platformConnectionFilesManager.SynchronizeConnectionFilesToTest(
                            destinationTestConnectionId, configuration, customerId, "CloudLogging",
                            PlatformType.ConnectionsFiles, key);
                        return new AzureLoggingStorageService(configuration, retryExecuter);
                    }, "CloudLoggingStorageService", -1);
                case MigrationPlatformImport.GoogleCloudStorage:
                    return MutexLocker.LockAndExecute(() =>
                    {
                        // This branch takes the same steps as the Azure branch, and the variable
                        // holds the connection Id.
                        var destinationTestCertificatePath = connectionEntry.Id;
                        ConfigurationUtils.ConfigureStorage(configuration, customerId, false, storageLocationManager);
                        FolderStructure.CreateRequiredFolders(configuration, false);
                        CloudLoggingStorageServiceFactory.platformConnectionFilesManager.SynchronizeConnectionFilesToTest(
                            destinationTestCertificatePath, configuration, customerId, "CloudLogging",
                            PlatformType.ConnectionsFiles, key);

                        return new GoogleLoggerStorageService(configuration, retryExecuter);
                    }, "CloudLoggingStorageService", -1);
            }

            // Reached for a null platform or for any destination other than AzureStorage and
            // GoogleCloudStorage. By that point the global settings and the merged configuration
            // have already been loaded.
            throw new ArgumentException("Unknown Server type", "serverType");
        }
    }
}
