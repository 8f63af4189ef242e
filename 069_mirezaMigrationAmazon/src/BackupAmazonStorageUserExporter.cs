using mireza.Common;
using mireza.Migration.Backup;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Storage;

using NLog;

namespace mireza.Migration.Amazon
{
    /// <summary>
    /// User exporter for Amazon S3 source bucket.
    /// </summary>
    /// <seealso cref="BackupUserExporter" />
    public sealed class BackupAmazonStorageUserExporter : BackupUserExporter
    {
        /// <summary>
        /// Initializes static members of the <see cref="BackupAmazonStorageUserExporter"/> class.
        /// </summary>
        static BackupAmazonStorageUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(BackupAmazonStorageUserExporter));
        }

        private readonly object syncRoot = new object();
        /// <summary>
        /// Volatile so the unlocked null check sees the fully assigned reference written under the
        /// lock.
        /// </summary>
        private volatile ICloudStorageService amazonCloudStorageService;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackupAmazonStorageUserExporter"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="backupDependencyFactory">The backup dependency factory.</param>
        public BackupAmazonStorageUserExporter(Configuration configuration, IBackupDependencyFactory backupDependencyFactory)
                                                    : base(configuration, backupDependencyFactory)
        {
        }

        /// <summary>
        /// Gets the cloud storage service (S3) for export backup.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <returns>ICloudStorageService.</returns>
        protected override ICloudStorageService GetCloudStorageServiceForExport
                                                            (Configuration configuration, UserConfiguration userConfiguration)
        {
            // Arguments are validated on every call, even after the service exists.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));

            // Unlocked check keeps the common path lock-free once the service exists.
            if (this.amazonCloudStorageService == null)
            {
                lock (this.syncRoot)
                {
                    // Checked again inside the lock because another thread may have created the
                    // service while this one waited.
                    if (this.amazonCloudStorageService == null)
                    {
                        // The service is built from the configuration of the first call only, and
                        // later calls get that instance whatever arguments they pass.
                        var amazonCloudStorageService = new AmazonCloudStorageService(configuration, true, userConfiguration, StorageObjectType.None);
                        amazonCloudStorageService.Init();
                        // Publish only after Init completes, so a thread skipping the lock never
                        // receives a half-initialized service.
                        this.amazonCloudStorageService = amazonCloudStorageService;
                    }
                }
            }

            return this.amazonCloudStorageService;
        }
    }
}
