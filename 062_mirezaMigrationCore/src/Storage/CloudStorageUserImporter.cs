/*
 * Writes one user's configuration to cloud storage as an indented JSON object. The object is named
 * from the user's ImportName and the configured ImportDomain, and is tagged with the user's node
 * id and a backup flag. The storage service must be initialised first; ProcessUser does this
 * itself through Init, which runs the service's Init at most once per instance.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageUserImporter
    {
        private readonly Configuration _configuration;
        private readonly UserConfiguration _userConfiguration;
        private readonly CloudStorageService _storageService;
        private static readonly Logger _logger = LogManager.GetLogger("CloudStorageUserImporter");
        private bool _isInitialized;

        public CloudStorageUserImporter(Configuration configuration, UserConfiguration userConfiguration, CloudStorageService storageService)
        {
            // Null arguments fail here at construction rather than later in ProcessUser.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));
            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _storageService = storageService;
        }

        /// <summary>
        /// The flag makes repeated calls cheap, so _storageService.Init runs only on the first call
        /// for this instance.
        /// </summary>
        public void Init()
        {
            if (!_isInitialized)
            {
                _storageService.Init();
                _isInitialized = true;
            }
        }

        public void ProcessUser()
        {
            Init();
            try
            {
                _logger.Debug("UserId: {UserId}", _userConfiguration.ImportName);
                var reference = new CloudStorageContentReference()
                {
                    ObjectName = _storageService.BuildUserObjectName(_userConfiguration.ImportName, _configuration.ImportDomain),
                    ContentType = ExportContentTypes.APPLICATION_JSON,
                    MetaData = new Dictionary<string, string>(),
                };

                reference.MetaData.Add(CloudStorageService.MetaMigratedDataKeyUserNodeId, _userConfiguration.NodeId);

                var isDeprovisioningBackup = _configuration.IsDeprovisioningArchive;
                _logger.Trace("isDeprovisioningBackup - {0}", isDeprovisioningBackup);

                // The key depends on IsInitialBackup: the CloudStorageService key when true, the
                // LegacyCloudStorageService key when false. The value stored under it is
                // IsDeprovisioningArchive, written as "True" or "False".
                var isInitialBackupKey = _configuration.IsInitialBackup ? CloudStorageService.MetaMigratedDataKeyIsInitialBackup : LegacyCloudStorageService.MetaMigratedDataKeyIsInitialBackup;

                reference.MetaData.Add(isInitialBackupKey, isDeprovisioningBackup.ToString());

                using (var metaDataStream = _storageService.GenerateJsonMetaDataStream(_userConfiguration, Newtonsoft.Json.Formatting.Indented, null))
                {
                    _storageService.UploadObject(reference, metaDataStream, false, null);
                }
            }
            catch (Exception x)
            {
                // Errors are logged with the user's ImportName and rethrown with their stack
                // intact.
                _logger.Error(x, "ProcessUser(): UserId: {UserId}", _userConfiguration.ImportName);
                throw;
            }
        }
    }
}
