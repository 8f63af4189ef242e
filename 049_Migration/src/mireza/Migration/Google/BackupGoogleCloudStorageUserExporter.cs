/*
 * Backup exporter for Google Cloud Storage that gives its base class one lazily created Cloud
 * Storage service. The service is initialized before it is handed out and is then reused for every
 * later export call on this instance.
 */
using mireza.Common;
using mireza.Migration.Backup;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Storage;
using mireza.Migration.Google.CloudStorage;
using NLog;
using System;

namespace mireza.Migration.Google
{
    public sealed class BackupGoogleCloudStorageUserExporter : BackupUserExporter
    {
        private ICloudStorageService _cloudStorageService;

        private readonly object _cloudStorageServiceLock = new object();

        /// <summary>
        /// Sets the _logger used by this exporter's log messages under its own name.
        /// </summary>
        static BackupGoogleCloudStorageUserExporter()
        {
            _logger = LogManager.GetLogger("BackupGoogleCloudStorageUserExporter");
        }

        public BackupGoogleCloudStorageUserExporter(Configuration configuration, IBackupDependencyFactory backupDependencyFactory)
            : base(configuration, backupDependencyFactory)
        {
        }

        protected override ICloudStorageService GetCloudStorageServiceForExport(Configuration configuration, UserConfiguration userConfiguration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));

            // Later calls get the service built from the first call's configuration and
            // userConfiguration, whatever arguments they pass.
            if (_cloudStorageService == null)
            {
                lock (_cloudStorageServiceLock)
                {
                    var storageService = new GoogleCloudStorageService(configuration, true, userConfiguration, Array.Empty<StorageObjectType>());
                    storageService.Init();
                    // Init runs before the field is assigned, so callers reading the field never
                    // get a service that has not been initialized.
                    _cloudStorageService = storageService;
                }
            }

            return _cloudStorageService;
        }
    }
}
