/*
 * Builds Google Cloud Storage service objects and clears the storage cache for a customer.
 * GetGoogleStorageService fills a Configuration for importing to Google Apps, using the bucket and
 * service account from CloudStorageConfiguration. Inside MutexLocker.LockAndExecute it configures
 * storage, creates folders, writes the P12 key to disk and passes the finished configuration to
 * the caller's factory. ClearStorageServiceCache configures storage the same way and removes the
 * SQLite cache files, using the same lock name.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using mireza.Common;
using NLog;
using PoweredBy.Domain.ConfigurationManagment;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Migration.Core;
using PoweredBy.Domain.CloudStorageLogs;

namespace PoweredBy.Domain.Common
{
    public static class CloudStorageUtils
    {
        #region Public Fields
        public const string GOOGLE_STORAGE_CONFIGURATION_ID = "F24DE3AE-4501-46A3-A7F9-1FF56F84D64E";

        /// <summary>
        /// The lock name given to MutexLocker.LockAndExecute by both methods below.
        /// </summary>
        public const string LOGGING_STORAGE_SERVICE_MUTEX = @"Global\CTS-CloudLoggingStorageServiceFactoryMutex";
        #endregion

        #region Private Fields
        private static readonly Logger logger = LogManager.GetLogger("CloudStorage");
        #endregion

        #region Methods
        /// <summary>
        /// Gets the gs service
        /// </summary>
        public static T GetGoogleStorageService<T>(
            Guid customerId,
            CloudStorageConfiguration config,
            string connection,
            IStorageLocationManager storageLocationManager,
            IRetryExecuter retryExecuter,
            Func<Configuration, IRetryExecuter, T> serviceCreateFunc)
        {
            logger.Debug("Get Google Storage Service");

            var configuration = new Configuration
            {
                GoogleCloudStorageServiceAccountEmailImport = config.ServiceAccountEmail,
                MultiServerMigration = true,
                ApplicationName = MiddlewareUtils.DEFAULT_MIGRATION_PROJECT_NAME,
                CustomerId = customerId,
                MigrationHistoryLocation = DatabasePlatform.SQLite,
                UseHybridDb = true,
                SqlConnectionString = connection,
                MigrationPlatformImport = MigrationPlatformImport.GoogleApps,
                GoogleCloudStorageBucketNameImport = config.BucketName,
                DatabaseProvider = default(DatabaseProvider)
            };

            // The delegate sets the key path on the configuration before invoking
            // serviceCreateFunc, and returns the factory's result, so the factory always sees a
            // configuration with storage, folders and key file prepared.
            return MutexLocker.LockAndExecute(() =>
            {
                ConfigurationUtils.ConfigureStorage(configuration, customerId, isRequestForDesktop: false, storageLocationManager);
                FolderStructure.CreateRequiredFolders(configuration, skipLoggingUpload: false);

                var keyStorageFolder = storageLocationManager.GetFilesFolder(customerId, MiddlewareUtils.DEFAULT_MIGRATION_PROJECT_NAME);
                // Writes to the fixed file name client-key.p12 in the folder returned for this
                // customer and the default project name, so a later call replaces the earlier key
                // file there.
                configuration.GoogleCloudStoragePrivateKeyPathImport = SaveOnDisk(keyStorageFolder, config.P12CertificateInBase64);

                return serviceCreateFunc.Invoke(configuration, retryExecuter);
            }, LOGGING_STORAGE_SERVICE_MUTEX);
        }

        public static void ClearStorageServiceCache(Guid customerId, IStorageLocationManager storageLocationManager)
        {
            Configuration configuration = new Configuration()
            {
                ApplicationName = MiddlewareUtils.DEFAULT_MIGRATION_PROJECT_NAME,
                CustomerId = customerId
            };

            // Here storage is configured before the lock is taken, whereas GetGoogleStorageService
            // configures it inside the lock.
            PoweredBy.Domain.ConfigurationManagment.ConfigurationUtils.ConfigureStorage(configuration, customerId, false, storageLocationManager);
            MutexLocker.LockAndExecute(() =>
            {
                // Removes the cache files for the ApplicationName and StorageContext that
                // ConfigureStorage set; the true return only gives the delegate a value to return.
                mireza.Common.Database.SqliteCacheCleaner.RemoveCacheFiles(configuration.ApplicationName, configuration.StorageContext);
                return true;
            }, LOGGING_STORAGE_SERVICE_MUTEX);
        }

        private static string SaveOnDisk(string storageLocation, string certyficateInBase64)
        {
            logger.Debug("Saving Google Cloud certyficate to disk");

            // Convert.FromBase64String throws FormatException for text that is not valid base64,
            // and File.WriteAllBytes overwrites an existing file.
            byte[] bytes = Convert.FromBase64String(certyficateInBase64);
            string pathTotalerKeyFile = Path.Combine(storageLocation, "client-key.p12");
            File.WriteAllBytes(pathTotalerKeyFile, bytes);

            return pathTotalerKeyFile;
        }
        #endregion Methods
    }
}
