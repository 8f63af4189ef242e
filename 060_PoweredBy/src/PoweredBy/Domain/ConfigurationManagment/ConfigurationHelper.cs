using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common.Utils;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using System;
using PoweredBy.DataAccess;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public class ConfigurationHelper : IConfigurationHelper
    {
        private readonly IStorageLocationManager _storageLocationManager;
        private readonly IConfigurationFilesManager _configurationFilesManager;
        private readonly IConnectionFactory _connectionFactory;

        private readonly IConfigurationRepository _configurationRepository;

        public ConfigurationHelper(
            IStorageLocationManager storageLocationManager,
            IConfigurationFilesManager configurationFilesManager,
            IConnectionFactory connectionFactory,
            IConfigurationRepository configurationRepository)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _configurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(ConfigurationHelper));

        /// <summary>
        /// Configuration can contains large files which set in configuration modules (ImportFile, ComplaceSettings file, MappingOverride file,ExchangeServiceImpersonator, DistributionGroupDirectory)
        ///
        /// This method convert serialized configuration string to <see cref="Configuration" />
        /// After creation configuration model is migrated to multi server way
        /// This is requared to save some data as SQLite database.
        /// Files data paths are config while depends on <see cref="StartMigrationData"/>.
        /// For project files data fix paths in configuration on folder in folder where project configuration file exits.
        /// For standalone files  data file is saved to temporary file and config path is modified
        /// </summary>
        /// <param name="data"></param>
        /// <param name="slaveSide"></param>
        /// <param name="clearSqliteCache"></param>
        /// <returns></returns>
        public Configuration PrepareConfigurationToMigrate(StartMigrationData data, bool slaveSide, bool clearSqliteCache = false)
        {
            var configuration = GetMultiServerConfiguration(data.SerializedConfigurationData, data.CustomerId, data.ApplicationName, slaveSide);
            FolderStructure.CreateRequiredFolders(configuration, true);

            if (clearSqliteCache)
            {
                // Failures while deleting the cache are swallowed so a stale cache never blocks
                // the start.
                SafeActionUtil.Execute(
                   () =>
                   {
                       Logger.Debug("We are using cache files which do not work well so if the sqlite conf is set to true. we'll delete it");
                       DbAccessFactory.RemoveCacheFiles(configuration);
                       Logger.Debug("Successfully deleted cache database files.");
                   });
            }

            // A null key is stored as an empty string.
            configuration.LicenseKey = string.IsNullOrEmpty(data.Key) ? string.Empty : data.Key;

            // The out paths are computed but not used further here.
            _configurationFilesManager.BuildMigrationPath(data, configuration, out var rootFolder, out var temporaryConfigurationPath);

            _configurationFilesManager.PreparingMigrationFilesData(data, configuration);

            // History and failed-item folders are set up only on the coordinating side; the slave
            // side skips them.
            if (!slaveSide)
            {
                // The returned paths are discarded; the calls are made for their side effects.
                _storageLocationManager.GetDomainHistoryFolder(configuration.ImportDomain);
                _storageLocationManager.GetFailedItemRootFolder(configuration.ImportDomain, configuration.ApplicationName);
            }

            return configuration;
        }

        /// <summary>
        /// Loads the stored configuration by id, then rewrites its file paths from the stored
        /// project files.
        /// </summary>
        public Configuration PrepareConfigurationToMigrate(BaseServiceRequest request, Guid configurationId, bool slaveSide)
        {
            var configuration = GetMultiServerConfiguration(configurationId, request.CustomerId, request.ApplicationName, slaveSide);
            FolderStructure.CreateRequiredFolders(configuration, true);
            _configurationFilesManager.SynchronizeProjectFiles(configuration, request.CustomerId, configurationId);
            return configuration;
        }

        public Configuration PrepareConfigurationToMigrate(string jsonConfigurationData, Guid configurationId, Guid customerId, bool slaveSide)
        {
            // The configuration id string serves as the application name, so folders are keyed by
            // id.
            var configuration = GetMultiServerConfiguration(jsonConfigurationData, customerId, configurationId.ToString(), slaveSide);
            FolderStructure.CreateRequiredFolders(configuration, true);
            _configurationFilesManager.SynchronizeProjectFiles(configuration, customerId, configurationId);

            return configuration;
        }


        /// <summary>
        /// Configuration can contains large files which set in configuration modules (ImportFile, ComplaceSettings file, MappingOverride file,ExchangeServiceImpersonator, DistributionGroupDirectory)
        /// This method convert serialized configuration string to <see cref="Configuration"/>
        /// After creation configuration model is migrated to multi server way
        /// This is requared to save some data as SQLite database.
        /// Files data paths are updated to configuration folder <see cref="StorageLocationPath"/> and folder for project <see cref="MelveVia.Grpc.Common.Models.StorageLocationModel.ProjectsFilesFolder"/>
        /// </summary>
        /// <param name="configurationData"></param>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <param name="slaveSide"></param>
        /// <returns></returns>
        public Configuration GetMultiServerConfiguration(string configurationData, Guid customerId, string applicationName, bool slaveSide)
        {
            // Deserializes first, then forces the multi-server settings, so values from the
            // serialized data for those fields are always overwritten.
            var configuration = ConfigurationUtils.DeserializeConfiguration(configurationData, applicationName, slaveSide);

            ConfigureMultiServer(configuration, applicationName, customerId);
            return configuration;
        }

        public Configuration GetMultiServerConfiguration(Guid configurationId, Guid customerId, string applicationName, bool slaveSide)
        {
            // Relies on GetById returning an entry; a missing id throws when entry is read.
            var entry = _configurationRepository.GetById(configurationId);
            return GetMultiServerConfiguration(entry.Configuration, customerId, applicationName, slaveSide);
        }

        /// <summary>
        /// Forces SQLite migration history with a hybrid database and takes the connection from the
        /// factory, replacing whatever the configuration held. An empty customer id is passed on as
        /// a flag to storage setup.
        /// </summary>
        public Configuration ConfigureMultiServer(Configuration configuration, string applicationName, Guid customerId)
        {
            var customerIdEmpty = customerId == Guid.Empty;

            configuration.MultiServerMigration = true;
            configuration.ApplicationName = applicationName;
            configuration.CustomerId = customerId;
            configuration.MigrationHistoryLocation = DatabasePlatform.SQLite;
            configuration.UseHybridDb = true;
            configuration.SqlConnectionString = _connectionFactory.ConnectionString;
            configuration.DatabaseProvider = _connectionFactory.DatabaseProvider;
            ConfigurationUtils.ConfigureStorage(configuration, customerId, customerIdEmpty, _storageLocationManager);
            return configuration;
        }
    }
}
