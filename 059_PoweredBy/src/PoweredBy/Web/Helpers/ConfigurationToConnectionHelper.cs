/*
 * Converts legacy migration configurations into reusable source and destination platform
 * connections and ties each configuration to a project through project-connection rows. There are
 * two entry points. MigrateConfigurationsToConnections bulk-upgrades a customer's stored
 * configurations, and CreateConfigurationFromUpload loads one uploaded configuration file from the
 * temp folder and persists it. Both build empty connection models, merge the configuration's
 * settings into them and hash the result. They compare that hash against hashes of the customer's
 * existing connections, which PrepareConnections decrypts and computes, so a matching connection
 * is reused instead of inserted again. The upload path keeps its working state in instance fields,
 * so its helpers must run in the order that method calls them, and one instance holds one upload's
 * state at a time.
 */
using Autofac;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Windows;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.Models.ZenroVoApi.Projects;
using PoweredBy.Web.Models.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.Helpers;
using PoweredBy.Domain.Constants;

namespace PoweredBy.Web.Helpers
{
    public partial class ConfigurationToConnectionHelper : IConfigurationToConnectionHelper
    {
        /// <summary>
        /// Uses a fixed logger name, so entries from this class appear under that name in the log
        /// output.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger("ConfigurationToPlatformConnectionHelper");

        /// <summary>
        /// Injected collaborators, each checked for null in the constructor.
        /// _dataAccessDependencies is a second route to configuration and project repositories,
        /// used here to mark failed upgrades and to list every project for trace logging.
        /// </summary>
        private readonly IApiDependencies _apiDependencies;
        private readonly IPlatformConnectionRepository _connectionRepository;
        private readonly IPlatformConnectionFileRepository _connectionFileRepository;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly ICommonWebDependencies _commonWebDependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;

        /// <summary>
        /// Upload state: the configuration loaded from the temp file.
        /// TryCreateConfigurationInstanceFromTemp sets it, and UpdateFilesPath, GetProject,
        /// CreateConfiguration and PreserveProjectLicense read it later.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// Error notification built during an upload; CreateConfigurationFromUpload copies it into
        /// its out parameter on every exit path through the finally block.
        /// </summary>
        private INotification _notification;
        /// <summary>
        /// Request model of the current upload; SetUniqueName may overwrite its ConfigurationName
        /// to avoid a clash inside the target project.
        /// </summary>
        private UploadConfigurationModel _uploadConfigurationModel;
        /// <summary>
        /// Absolute path of the uploaded file, built by IsUploadedFileExist, read by the loader,
        /// then deleted once the configuration entry has been built.
        /// </summary>
        private string _fullConfigurationFilePath;
        /// <summary>
        /// Optional files attached to an upload. When set, UpdateFilesPath points configuration
        /// paths at fixed file names, and SetConfigurationFile stores the non-null ones against the
        /// new configuration entry.
        /// </summary>
        private ConfigurationFile _configFileImport;
        private ConfigurationFile _googleServiceSettingsFileImport;
        private ConfigurationFile _pfxFile;
        private ConfigurationFile _configFile;
        private ConfigurationFile _googleServiceSettingsFile;
        private ConfigurationFile _pfxFileExport;
        private ConfigurationFile _exportSettingsFile;
        private ConfigurationFile _importSettingsFile;

        /// <summary>
        /// Throws ArgumentNullException for any null dependency among the six it keeps.
        /// </summary>
        public ConfigurationToConnectionHelper(
            IApiDependencies apiDependencies,
            IPlatformConnectionRepository connectionRepository,
            IPlatformConnectionFileRepository connectionFileRepository,
            IProjectConnectionRepository projectConnectionRepository,
            ICommonWebDependencies commonWebDependencies, 
            IDataAccessDependencies dataAccessDependencies, 
            IConnectionFactory connectionFactory)
        {
            _apiDependencies = apiDependencies ?? throw new ArgumentNullException(nameof(apiDependencies));
            _connectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
            _connectionFileRepository = connectionFileRepository ?? throw new ArgumentNullException(nameof(connectionFileRepository));
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            _commonWebDependencies = commonWebDependencies ?? throw new ArgumentNullException(nameof(commonWebDependencies));
            _dataAccessDependencies = dataAccessDependencies ?? throw new ArgumentNullException(nameof(dataAccessDependencies));
        }

        /// <summary>
        /// Bulk upgrade for one customer. Only configurations whose UpgradeState equals 1 are
        /// processed, grouped by project. Any exception that escapes is caught and reported in the
        /// returned status instead of being thrown. Failures of single configurations are caught
        /// inside UpgradeProjectConfigurations, so they do not make the overall status
        /// unsuccessful.
        /// </summary>
        public ProjectMigrationStatusModel MigrateConfigurationsToConnections(Guid customerId)
        {
            var status = new ProjectMigrationStatusModel();

            try
            {
                var projects = _apiDependencies.ProjectRepository.GetProjectsByCustomerId(customerId).ToList();
                // The null-conditional operators let a null repository result fall through to the
                // empty check below rather than throwing here.
                var configurations = _apiDependencies.ConfigurationRepository.GetConfigurationsByCustomer(customerId)?
                    .Where(e => e.UpgradeState == 1)?.ToList();

                // Connections are split by type so that a source and a destination with identical
                // settings are never matched against each other.
                var platformConnections = _connectionRepository.GetByCustomerId(customerId);
                var sourcePlatformConnections = platformConnections?.Where(e => e.ConnectionType == PlatformConnectionType.Source);
                var destinationPlatformConnections = platformConnections?.Where(e => e.ConnectionType == PlatformConnectionType.Destination);

                // A null or empty list counts as success with zero upgrades; the reason text is
                // still filled in for the caller to show.
                if (!CollectionHelpers.HasElements(configurations))
                {
                    _logger.Info("No Configurations found");

                    status.UpgradeSuccessful = true;
                    status.TotalConfigsUpgrades = 0;
                    status.UpgradeFailureReason = "No Configurations found";

                    return status;
                }

                _logger.Info("Configurations found for migration:{0}", configurations.Count());

                // Maps keyed by connection id. The hash maps are passed to every project's
                // upgrade, which adds connections it creates, so later configurations, even in
                // other projects, reuse them within the same run.
                var sourceConnections = new Dictionary<int, ConnectionsDetailsBase>();
                var sourceConnectionsHash = new Dictionary<int, string>();

                var destinationConnections = new Dictionary<int, ConnectionsDetailsBase>();
                var destinationConnectionsHash = new Dictionary<int, string>();

                // PrepareConnections enumerates its input directly, so a null connection list from
                // the repository raises an exception that ends in the catch block below.
                PrepareConnections(destinationPlatformConnections, destinationConnections, destinationConnectionsHash);
                PrepareConnections(sourcePlatformConnections, sourceConnections, sourceConnectionsHash);

                // Configurations whose ProjectId matches none of the customer's projects are never
                // passed on and are not counted.
                foreach (var project in projects)
                {
                    _logger.Trace("Processing project with name {0}", project.Domain);

                    // Deferred query; it is enumerated again inside the upgrade and once more by
                    // Count below.
                    var projectConfigurations = configurations.Where(e => e.ProjectId == project.Id);

                    UpgradeProjectConfigurations(project, sourceConnectionsHash, destinationConnectionsHash, projectConfigurations, customerId);

                    // Counts every configuration handed to the project, including those whose
                    // upgrade failed and was only logged.
                    status.TotalConfigsUpgrades += projectConfigurations.Count();
                }

                status.UpgradeSuccessful = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MigrateConfigurationsToConnections failed");

                status.UpgradeSuccessful = false;

                // On failure the exception message is embedded in the reason, for example
                // "...connection system due to exception. Timeout".
                status.UpgradeFailureReason = string.Format(
                    "Failed to migrate configurations to new connection system due to exception. {0}",
                    ex.Message);
            }

            return status;
        }

        /// <summary>
        /// Creates a configuration, its connections and, if needed, a project from an uploaded
        /// file. It returns false with a notification when the file is missing or unreadable, when
        /// the project is archived, or when migration items cannot be saved. Other exceptions are
        /// logged, audited and rethrown. By the time the archived check runs, connections and
        /// possibly a new project may already have been inserted.
        /// </summary>
        public bool CreateConfigurationFromUpload(
            Guid customerId,
            UploadConfigurationModel uploadConfigurationModel,
            out INotification notification,
            out UploadConfigurationConnectionsResultModel model)
        {
            // An empty customer id is rejected with ArgumentNullException, the same type used for
            // a null model.
            if (customerId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(customerId));
            }

            // Stored in a field because IsUploadedFileExist, CreateConfiguration and SetUniqueName
            // read it and SetUniqueName may change its name.
            _uploadConfigurationModel = uploadConfigurationModel ?? throw new ArgumentNullException(nameof(uploadConfigurationModel));

            model = null;

            // The current user id is later passed as the second argument to the configuration,
            // file and migration-item repository calls and becomes CreatedBy of a new project
            // connection.
            var userId = _commonWebDependencies.UserInfoProvider.CurrentUser.UserId;

            try
            {
                // Order matters: this check builds _fullConfigurationFilePath, which the loader on
                // the next step reads.
                if (!IsUploadedFileExist())
                {
                    notification = _notification;

                    return false;
                }

                if (!TryCreateConfigurationInstanceFromTemp())
                {
                    notification = _notification;

                    return false;
                }

                // These flags only feed the result model, telling the caller whether an existing
                // connection was reused.
                var isPlatformSourceConnectionUsed = false;
                var isPlatformDestinationConnectionUsed = false;

                // Loads every project connection without a customer filter; matches are made later
                // by connection ids, which come from this customer's connections.
                var projectConnections = _projectConnectionRepository.GetAll();

                var platformConnections = _connectionRepository.GetByCustomerId(customerId);
                var platformSourceConnections = platformConnections?.Where(e => e.ConnectionType == PlatformConnectionType.Source);
                var platformDestinationConnections = platformConnections?.Where(e => e.ConnectionType == PlatformConnectionType.Destination);

                // The models below may be null for platforms without a case in
                // GetModelByBoxingSettings; this path passes null files to the connection
                // factories, so the model is not used for file copying here.
                var exportBoxingSettings = _apiDependencies.SettingsResolver.GetSourceBoxingSettings(_configuration);
                var importBoxingSettings = _apiDependencies.SettingsResolver.GetDestinationBoxingSettings(_configuration);

                var exportModel = GetModelByBoxingSettings(_configuration, exportBoxingSettings, true);
                var importModel = GetModelByBoxingSettings(_configuration, importBoxingSettings, false);

                // Enum values are cast to int because the empty-model factory and
                // PlatformConnectionEntry.Platform work with integer platform codes.
                var configMigratedOn = (int)_configuration.MigrationPlatformImport;

                var configMigratedFrom = (int)_configuration.MigrationPlatform;

                var sourceConnection = ConnectionConfigurationHelper.GetEmptyConnectionModelByType(PlatformConnectionType.Source, configMigratedFrom);
                sourceConnection.Platform = (int)ConfigurationAvailableHostedPlatformHelper.GetHostedExportPlatformParentIfExists(_configuration.MigrationPlatform); //keep same SourcePlatformType off customized platform
                sourceConnection.ConnectionType = PlatformConnectionType.Source;

                var destinationConnection = ConnectionConfigurationHelper.GetEmptyConnectionModelByType(PlatformConnectionType.Destination, configMigratedOn);
                // As for the source, the destination keeps the parent platform of a hosted import
                // platform where one exists.
                destinationConnection.Platform = (int)ConfigurationAvailableHostedPlatformHelper.GetHostedImportPlatformParentIfExists(_configuration.MigrationPlatformImport);
                destinationConnection.ConnectionType = PlatformConnectionType.Destination;

                // Merging happens before hashing so that the hashes reflect the configuration's
                // actual settings, not the empty defaults.
                ConnectionConfigurationHelper.MergeConfigurationToConnection(_configuration, sourceConnection);
                ConnectionConfigurationHelper.MergeConfigurationToConnection(_configuration, destinationConnection);

                // These root paths become the new connections' Domain and shape their display
                // names.
                var sourceFileSystemPath = GetFileSystemRootPath(exportBoxingSettings);
                var destinationFileSystemPath = GetDestinationFileSystemRootPath(importBoxingSettings);

                var uploadSourceConnectionHashValue = GetPlatformConnectionHash(sourceConnection);
                var uploadDestinationConnectionHashValue = GetPlatformConnectionHash(destinationConnection);

                var destinationConnections = new Dictionary<int, ConnectionsDetailsBase>();
                var destinationConnectionsHash = new Dictionary<int, string>();

                var sourceConnections = new Dictionary<int, ConnectionsDetailsBase>();
                var sourceConnectionsHash = new Dictionary<int, string>();

                PrepareConnections(platformDestinationConnections, destinationConnections, destinationConnectionsHash);
                PrepareConnections(platformSourceConnections, sourceConnections, sourceConnectionsHash);

                // Deferred queries over the hash maps; Any and First below re-evaluate them, each
                // yielding ids whose stored hash equals the uploaded one.
                var existingSourceConnectionIds = sourceConnectionsHash
                    .Where(e => e.Value == uploadSourceConnectionHashValue)
                    .Select(e => e.Key);

                var existingDestinationConnectionIds = destinationConnectionsHash
                    .Where(e => e.Value == uploadDestinationConnectionHashValue)
                    .Select(e => e.Key);

                PlatformConnectionEntry sourceConnectionEntry = null;

                // We must check if any connection in project uses the same connection
                if (!existingSourceConnectionIds.Any() || uploadConfigurationModel.CreateNewProject)
                {
                    sourceConnectionEntry = CreateSourcePlatformConnection(sourceConnection, customerId, sourceFileSystemPath, sourceConnection.Platform, exportModel, null);
                }
                else
                {
                    // Reuses the connection whose id is the first hash match in dictionary
                    // enumeration order.
                    sourceConnectionEntry = platformSourceConnections.First(p => p.Id == existingSourceConnectionIds.First());
                    isPlatformSourceConnectionUsed = true;
                }

                PlatformConnectionEntry destinationConnectionEntry = null;

                // We must check if any connection in project uses the same connection
                if (!existingDestinationConnectionIds.Any() || uploadConfigurationModel.CreateNewProject)
                {
                    destinationConnectionEntry = CreateDestinationPlatformConnection(destinationConnection, customerId, destinationFileSystemPath, destinationConnection.Platform, importModel, null);
                }
                else
                {
                    destinationConnectionEntry = platformDestinationConnections.First(p => p.Id == existingDestinationConnectionIds.First());
                    isPlatformDestinationConnectionUsed = true;
                }

                ProjectConnectionEntry projectConnectionEntry = null;

                // An existing project is reused directly only when the exact source and
                // destination pair is already mapped to one.
                if (!uploadConfigurationModel.CreateNewProject)
                {
                    projectConnectionEntry = GetProjectConnection(sourceConnectionEntry, destinationConnectionEntry, projectConnections);
                }

                // Project
                ProjectEntry project = null;

                if (projectConnectionEntry != null)
                {
                    project = _apiDependencies.ProjectRepository.GetById(projectConnectionEntry.ProjectId);
                }
                else
                {
                    // Without an exact pair, GetProject either finds a non-archived project
                    // already using this destination or inserts a new one.
                    project = GetProject(destinationConnectionEntry, platformDestinationConnections, projectConnections, customerId, uploadConfigurationModel.CreateNewProject);
                }

                // A null project is not treated as archived here.
                if (project?.IsArchived ?? false)
                {
                    _logger.Warn("Can't create configuration in archived projects!");

                    // Built inline rather than through CreateNotification because the message
                    // carries the project domain as an argument.
                    _notification = _commonWebDependencies.NotificationManager
                        .CreateBuilder(_commonWebDependencies.UserInfoProvider)
                        .Create(
                            NotificationMessage.Create(StringKeys.ConfigurationCreationFailed),
                            NotificationMessage.Create(StringKeys.ConfigurationCreationInArchivedProject, project.Domain),
                            MetaType.Automatic, // Important as we dont want to save this notification.
                            NotificationLevel.Error,
                            NotificationType.TextWithTitle);

                    notification = _notification;

                    return false;
                }

                // Paths must be rewritten before CreateConfiguration serializes the configuration,
                // or the stored configuration keeps the uploaded paths.
                UpdateFilesPath();

                var migrationItems = GetAllMigrationItems();
                // May rename the upload to keep names unique inside the project; the entry gets a
                // new Guid that is also used during serialization.
                var resultConfigurationEntry = CreateConfiguration(project.Id);
                PreserveProjectLicense(project);

                // The temp file is deleted before the entry is inserted, so a failure after this
                // point cannot be retried from the same upload file.
                _commonWebDependencies.LocationManager.DeleteFile(_fullConfigurationFilePath);

                _apiDependencies.ConfigurationRepository.Insert(resultConfigurationEntry, userId);

                // Attached files need the entry's id, so they are stored only after the insert.
                SetConfigurationFile(resultConfigurationEntry, userId);

                // On failure the configuration entry and its files stay inserted; only the
                // notification and false return signal the problem.
                if (!MigrationItemRepositoryWithContext(migrationItems, resultConfigurationEntry.Id, userId))
                {
                    notification = _notification;

                    return false;
                }

                // Connection ids are written through the dedicated UpdateConnectionsIds call
                // rather than a full update of the entry.
                resultConfigurationEntry.SourceConnectionId = sourceConnectionEntry.Id;
                resultConfigurationEntry.DestinationConnectionId = destinationConnectionEntry.Id;

                _apiDependencies.ConfigurationRepository
                    .UpdateConnectionsIds(resultConfigurationEntry.Id, resultConfigurationEntry.SourceConnectionId.Value, resultConfigurationEntry.DestinationConnectionId.Value);

                // project connection
                int projectConnectionEntryId = 0;

                // With no mapped pair, a new project connection is inserted; its Id is read back
                // from the entity after Insert.
                if (projectConnectionEntry == null)
                {
                    var newProjectConnection = new ProjectConnectionEntry
                    {
                        ProjectId = project.Id,
                        DestinationConnectionId = destinationConnectionEntry.Id,
                        SourceConnectionId = sourceConnectionEntry.Id,
                        CreatedBy = userId,
                        CreatedOn = DateTime.Now,
                    };

                    _projectConnectionRepository.Insert(newProjectConnection);

                    projectConnectionEntryId = newProjectConnection.Id;
                }
                else
                {
                    projectConnectionEntryId = projectConnectionEntry.Id;
                }

                // Create new database type for configuration-item
                _apiDependencies.ServiceCaller.SendCommand(() =>
                {
                    _apiDependencies.MigrationService.CreateDatabase(
                        resultConfigurationEntry.Id.ToString(),
                        customerId.ToString(),
                        isRequestForDesktop: false);
                });

                // GoDirectlyToBatchScreen is true only when an already mapped source and
                // destination pair was found.
                model = new UploadConfigurationConnectionsResultModel
                {
                    ConfigurationId = resultConfigurationEntry.Id,
                    ProjectId = project.Id,
                    DestinationConnectionId = destinationConnectionEntry.Id,
                    SourceConnectionId = sourceConnectionEntry.Id,
                    ProjectConnectionId = projectConnectionEntryId,
                    GoDirectlyToBatchScreen = projectConnectionEntry != null,
                    IsExistingDestinationConnection = isPlatformDestinationConnectionUsed,
                    IsExistingSourceConnection = isPlatformSourceConnectionUsed
                };
            }
            catch (Exception e)
            {
                // The exception is logged and audited, then rethrown unchanged; the finally block
                // still assigns the notification.
                _logger.Error(e);

                _commonWebDependencies.AuditManager.AuditError("Configuration-upload failed!", e);

                throw;
            }
            finally
            {
                notification = _notification;
            }

            return true;
        }

        /// <summary>
        /// Deserializes the stored JSON into the connection view model for the given type and
        /// platform and hashes it; it returns null if deserialization yields null.
        /// </summary>
        private string GetPlatformConnectionHash(string platformConnectionJson, PlatformConnectionType PlatformConnectionType, int platformType)
        {
            var connection = ConnectionConfigurationHelper.GetConnectionViewModelFromJson(platformConnectionJson, PlatformConnectionType, platformType);

            return connection?.GetHash();
        }

        /// <summary>
        /// Null-safe hash of an already built connection model, used for the uploaded or upgraded
        /// configuration's connections.
        /// </summary>
        private string GetPlatformConnectionHash(ConnectionsDetailsBase platformConnectionObject)
        {
            return platformConnectionObject?.GetHash();
        }

        /// <summary>
        /// Overwrites Platform with the stored entry's platform so the object carries the platform
        /// code of its database row.
        /// </summary>
        private ConnectionsDetailsBase GetPlatformConnectionObject(string platformConnectionJson, PlatformConnectionType PlatformConnectionType, int platformType)
        {
            var platformObject = ConnectionConfigurationHelper.GetConnectionViewModelFromJson(platformConnectionJson, PlatformConnectionType, platformType);
            platformObject.Platform = platformType;

            return platformObject;
        }

        /// <summary>
        /// Finds the root path by reflection on the runtime type of MainSettings. A
        /// SourceRootFilePath property wins and its value is returned as is, possibly null.
        /// Otherwise a non-empty DestinationRootFilePath is split on "////" with empty pieces
        /// dropped, and the second piece is returned: "a////b" yields "b". A value that yields only
        /// one piece makes the [1] index throw. Settings with neither property give an empty
        /// string.
        /// </summary>
        private string GetFileSystemRootPath(BoxingSettings configSetting)
        {
            string firstSystemPath = string.Empty;

            var settingPropertes = new List<System.Reflection.PropertyInfo>(configSetting.MainSettings.GetType().GetProperties());

            if (settingPropertes.Any(ex => ex.Name == "SourceRootFilePath"))
            {
                firstSystemPath = (string)settingPropertes.FirstOrDefault(ex => ex.Name == "SourceRootFilePath").GetValue(configSetting.MainSettings, null);
            }
            else
            {
                if (settingPropertes.Any(ex => ex.Name == "DestinationRootFilePath"))
                {
                    var filePropertyInfo = settingPropertes.FirstOrDefault(ex => ex.Name == "DestinationRootFilePath");

                    if (!string.IsNullOrEmpty((string)filePropertyInfo.GetValue(configSetting.MainSettings, null)))
                    {
                        firstSystemPath = ((string)filePropertyInfo.GetValue(configSetting.MainSettings, null)).Split(new[] { "////" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    }
                }
            }

            return firstSystemPath;
        }

        /// <summary>
        /// Unlike GetFileSystemRootPath, this only looks at SourceRootFilePath and returns an empty
        /// string when the settings type has no such property.
        /// </summary>
        private string GetDestinationFileSystemRootPath(BoxingSettings importSettings)
        {
            string rootPath = string.Empty;

            var settingPropertes = new List<System.Reflection.PropertyInfo>(importSettings.MainSettings.GetType().GetProperties());

            if (settingPropertes.Any(ex => ex.Name == "SourceRootFilePath"))
            {
                rootPath = (string)settingPropertes.FirstOrDefault(ex => ex.Name == "SourceRootFilePath").GetValue(importSettings.MainSettings, null);
            }

            return rootPath;
        }

        /// <summary>
        /// Upgrades one project's configurations one at a time, each in its own try block. For
        /// each, it builds and hashes both connections, reuses an existing connection with a
        /// matching hash or creates one with the configuration's files, and records new hashes for
        /// later reuse. It then writes the connection ids, picks a target project and queues a
        /// project connection in memory. The queued rows are inserted only once all configurations
        /// are done.
        /// </summary>
        private void UpgradeProjectConfigurations(
            ProjectEntry project,
            Dictionary<int, string> sourceConnectionsHash,
            Dictionary<int, string> destinationConnectionsHash,
            IEnumerable<ConfigurationEntry> projectConfigurations,
            Guid customerId)
        {
            // A null project, or no configurations, means nothing is loaded or inserted.
            if (project == null || projectConfigurations == null || !projectConfigurations.Any())
            {
                return;
            }

            // The working list starts with this project's stored connections, which have non-zero
            // Ids; rows added below keep Id 0, and InsertProjectConnections relies on that to tell
            // them apart.
            var projectConnections = _projectConnectionRepository.GetProjectConnectionsByProjectId(project.Id)?.ToList()
                ?? new List<ProjectConnectionEntry>();

            // Configurations are processed in order, so a connection created for one becomes
            // reusable by hash for every later one.
            foreach (var configurationEntry in projectConfigurations)
            {
                try
                {
                    var configuration = ConfigurationUtils.DeserializeConfiguration(configurationEntry.Configuration, configurationEntry.Id, true);

                    // Stored files are passed to the connection factories so that a matching file
                    // is copied onto a newly created connection.
                    var configurationFiles = _apiDependencies.ConfigurationFileRepository.GetConfigurationFiles(configurationEntry.Id);

                    var exportBoxingSettings = _apiDependencies.SettingsResolver.GetSourceBoxingSettings(configuration);
                    var importBoxingSettings = _apiDependencies.SettingsResolver.GetDestinationBoxingSettings(configuration);

                    var exportModel = GetModelByBoxingSettings(configuration, exportBoxingSettings, true);
                    var importModel = GetModelByBoxingSettings(configuration, importBoxingSettings, false);

                    var configMigratedOn = (int)configuration.MigrationPlatformImport;
                    var configMigratedFrom = (int)configuration.MigrationPlatform;

                    var sourceConnection = ConnectionConfigurationHelper.GetEmptyConnectionModelByType(PlatformConnectionType.Source, configMigratedFrom);
                    sourceConnection.Platform = (int)ConfigurationAvailableHostedPlatformHelper.GetHostedExportPlatformParentIfExists(configuration.MigrationPlatform);
                    sourceConnection.ConnectionType = PlatformConnectionType.Source;

                    var destinationConnection = ConnectionConfigurationHelper.GetEmptyConnectionModelByType(PlatformConnectionType.Destination, configMigratedOn);
                    destinationConnection.Platform = (int)ConfigurationAvailableHostedPlatformHelper.GetHostedImportPlatformParentIfExists(configuration.MigrationPlatformImport);
                    destinationConnection.ConnectionType = PlatformConnectionType.Destination;

                    _logger.Trace("Upgrading configuration {0} from {1} to {2}", configurationEntry.Name, configuration.MigrationPlatform, configuration.MigrationPlatformImport);

                    ConnectionConfigurationHelper.MergeConfigurationToConnection(configuration, sourceConnection);
                    ConnectionConfigurationHelper.MergeConfigurationToConnection(configuration, destinationConnection);

                    var sourceFileSystemPath = GetFileSystemRootPath(exportBoxingSettings);
                    var destinationFileSystemPath = GetDestinationFileSystemRootPath(importBoxingSettings);

                    var sourceHash = GetPlatformConnectionHash(sourceConnection);
                    var destinationHash = GetPlatformConnectionHash(destinationConnection);

                    var existingSourceConnectionIds = sourceConnectionsHash
                        .Where(e => e.Value == sourceHash)
                        .Select(e => e.Key);

                    var existingDestinationConnectionIds = destinationConnectionsHash
                        .Where(e => e.Value == destinationHash)
                        .Select(e => e.Key);

                    PlatformConnectionEntry sourceConnectionEntry = null;

                    // Unlike the upload path, there is no option to force a new connection; a hash
                    // match always means reuse.
                    if (!existingSourceConnectionIds.Any())
                    {
                        sourceConnectionEntry = CreateSourcePlatformConnection(sourceConnection, customerId, sourceFileSystemPath, configMigratedFrom, exportModel, configurationFiles);
                    }
                    else
                    {
                        _logger.Trace("Source connection with hash {0} for platform {1} already exists with id {2}", sourceHash, sourceConnection.Platform, existingSourceConnectionIds.First());
                    }

                    // Only connections created here with a non-empty hash are added; the id is
                    // new, so Add cannot collide with an existing key.
                    if (sourceConnectionEntry != null && !string.IsNullOrEmpty(sourceHash))
                    {
                        sourceConnectionsHash.Add(sourceConnectionEntry.Id, sourceHash);
                    }

                    PlatformConnectionEntry destinationConnectionEntry = null;

                    if (!existingDestinationConnectionIds.Any())
                    {
                        destinationConnectionEntry = CreateDestinationPlatformConnection(destinationConnection, customerId, destinationFileSystemPath, configMigratedOn, importModel, configurationFiles);
                    }
                    else
                    {
                        _logger.Trace("Destination connection with hash {0} for platform {1} already exists with id {2}", destinationHash, destinationConnection.Platform, existingDestinationConnectionIds.First());
                    }

                    if (destinationConnectionEntry != null && !string.IsNullOrEmpty(destinationHash))
                    {
                        destinationConnectionsHash.Add(destinationConnectionEntry.Id, destinationHash);
                    }

                    // Takes the created connection's id, or else the first existing match; exactly
                    // one of the two is available at this point.
                    configurationEntry.SourceConnectionId = sourceConnectionEntry?.Id ?? existingSourceConnectionIds.First();
                    configurationEntry.DestinationConnectionId = destinationConnectionEntry?.Id ?? existingDestinationConnectionIds.First();

                    _apiDependencies.ConfigurationRepository.UpdateConnectionsIds(
                        configurationEntry.Id,
                        configurationEntry.SourceConnectionId.Value,
                        configurationEntry.DestinationConnectionId.Value);

                    // May return a different or newly created project, because each project keeps
                    // a single destination connection.
                    var targetProject = GetProjectForDestination(project, configurationEntry.DestinationConnectionId.Value, projectConnections);

                    // Queued with the configuration's own creator and creation time rather than
                    // the current time.
                    AddProjectConnection(
                        targetProject.Id,
                        configurationEntry.SourceConnectionId.Value,
                        configurationEntry.DestinationConnectionId.Value,
                        configurationEntry.CreatedBy,
                        configurationEntry.CreatedOn,
                        projectConnections);

                    // A configuration moved to another project is saved with its new ProjectId;
                    // the customer id goes as the second argument of Update.
                    if (targetProject.Id != configurationEntry.ProjectId)
                    {
                        configurationEntry.ProjectId = targetProject.Id;
                        _apiDependencies.ConfigurationRepository.Update(configurationEntry, customerId);
                    }

                    // Marked only after every step succeeded; any exception skips the mark.
                    _apiDependencies.ConfigurationRepository.MarkConfigurationAsUpgraded(configurationEntry.Id);
                }
                catch (NotSupportedException ex)
                {
                    // A NotSupportedException is still marked as upgraded, through the data-access
                    // repository, so it is not picked up again; a failure of that mark is logged
                    // and swallowed.
                    _logger.Error(ex, "Configuration {0} could not be upgraded", configurationEntry?.Id);

                    if (configurationEntry != null)
                    {
                        try
                        {
                            _dataAccessDependencies.ConfigurationRepository.MarkConfigurationAsUpgraded(configurationEntry.Id);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Configuration {0} could not be marked as upgraded", configurationEntry.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is only logged, leaving that configuration unmarked and
                    // the loop continuing with the next one.
                    _logger.Error(ex, "Configuration {0} could not be upgraded", configurationEntry?.Id);
                }
            }

            _logger.Trace("Saving project connections");

            // All queued project connections are written here, after the loop, including those
            // pointing at projects created during it.
            InsertProjectConnections(projectConnections);
        }

        /// <summary>
        /// Picks the project a configuration belongs to so that a project keeps one destination
        /// connection. The project is kept if none of its connections uses another destination.
        /// Otherwise a connection of this project with the same destination, then any project in
        /// the list using it, is returned. Failing both, a copy of the project is inserted.
        /// </summary>
        private ProjectEntry GetProjectForDestination(ProjectEntry project, int destinationConnectionId, List<ProjectConnectionEntry> projectConnections)
        {
            if (!projectConnections.Any(e => e.ProjectId == project.Id && e.DestinationConnectionId != destinationConnectionId))
            {
                return project;
            }

            // These rows carry this project's own id, so this branch fetches the same project
            // again from the repository.
            var projectDestinationConnections = projectConnections.Where(e => e.ProjectId == project.Id && e.DestinationConnectionId == destinationConnectionId);

            if (projectDestinationConnections.Any())
            {
                return _apiDependencies.ProjectRepository.GetById(projectDestinationConnections.First().ProjectId);
            }

            // The list holds this project's rows plus rows queued in this run, so this finds
            // projects copied earlier for the same destination. For example, P already uses
            // destination 5 and a configuration needs 7: no row for 7 exists, so "P (7)" is
            // created. A second configuration needing 7 then finds that row and gets "P (7)".
            var destinationConnections = projectConnections.Where(e => e.DestinationConnectionId == destinationConnectionId);

            if (destinationConnections.Any())
            {
                return _apiDependencies.ProjectRepository.GetById(destinationConnections.First().ProjectId);
            }

            _logger.Trace("Creating project from {0} for destination connection {1}", project.Domain, destinationConnectionId);

            // The copy keeps the original's fields, including CreatedOn and IsArchived, and gets a
            // new Id and a domain such as "Main (42)", built from the destination connection id.
            var newProject = new ProjectEntry
            {
                Id = Guid.NewGuid(),
                CreatedBy = project.CreatedBy,
                CreatedOn = project.CreatedOn,
                CustomerId = project.CustomerId,
                Data = project.Data,
                Domain = string.Format("{0} ({1})", project.Domain, destinationConnectionId),
                HasFullDomainStats = project.HasFullDomainStats,
                IsArchived = project.IsArchived,
                SizeToEstimate = project.SizeToEstimate,
                StoreHistoryInSqlite = project.StoreHistoryInSqlite
            };

            _apiDependencies.ProjectRepository.Insert(newProject);

            var licenseResult = _apiDependencies.LicenseManager.GetLicenseInfo(project.Id, false);

            // The license is copied only when the lookup succeeds and returns both a key and a
            // domain license; the domain license is stored as Json.NET-serialized text.
            if (licenseResult.Success
                && licenseResult.Value != null
                && !string.IsNullOrEmpty(licenseResult.Value.Key)
                && licenseResult.Value.DomainLicense != null)
            {
                var license = licenseResult.Value;

                _logger.Trace("Copying license of project {0}", project.Domain);

                var projectLicense = new ProjectLicenseEntry
                {
                    ProjectId = newProject.Id,
                    UpdatedOn = DateTime.UtcNow,
                    LicenseKey = license.Key,
                    Data = JsonConvert.SerializeObject(license.DomainLicense)
                };

                _apiDependencies.ProjectRepository.SetLicense(projectLicense);
            }

            return newProject;
        }

        /// <summary>
        /// Serializes the connection model to JSON and encrypts it as the stored settings. The name
        /// is "&lt;domain&gt; - &lt;platform description&gt;", or "Source - &lt;platform
        /// description&gt;" when the domain is exactly empty. The description comes from the export
        /// platform enum, and the row is marked as created from a configuration. Files are attached
        /// only when a file list is passed, which the upgrade path does and the upload path does
        /// not.
        /// </summary>
        private PlatformConnectionEntry CreateSourcePlatformConnection(
            ConnectionsDetailsBase connection,
            Guid customerId,
            string domain,
            int platform,
            object model,
            IEnumerable<ConfigurationFile> configurationFiles)
        {
            var settingsJson = JsonConvert.SerializeObject(connection);
            var encryptedSettings = _commonWebDependencies.ConnectionEncryption.Encrypt(settingsJson);
            var platformName = PoweredBy.Common.Helpers.DescriptionAttr((MigrationPlatformExport)platform);

            var platformConnectionEntry = new PlatformConnectionEntry
            {
                ConnectionType = PlatformConnectionType.Source,
                CustomerId = customerId,
                Domain = domain,
                Name = domain == string.Empty
                    ? string.Format("{0} - {1}", "Source", platformName)
                    : string.Format("{0} - {1}", domain, platformName),
                MigratedFromVersion = "Configuration",
                TestStatus = default(PlatformConnectionStatus),
                Settings = encryptedSettings,
                CreatedOn = DateTime.UtcNow,
                Tags = string.Empty,
                Platform = platform
            };

            // The entry's Id is read after Insert, both to attach files and by the callers.
            _connectionRepository.Insert(platformConnectionEntry);

            if (configurationFiles != null)
            {
                UpdatePlatformConnectionFiles(platformConnectionEntry.Id, model, configurationFiles);
            }

            return platformConnectionEntry;
        }

        /// <summary>
        /// Mirror of CreateSourcePlatformConnection for destinations: the platform description
        /// comes from the import enum and the fallback name starts with "Destination".
        /// </summary>
        private PlatformConnectionEntry CreateDestinationPlatformConnection(
            ConnectionsDetailsBase connection,
            Guid customerId,
            string domain,
            int platform,
            object model,
            IEnumerable<ConfigurationFile> configurationFiles)
        {
            var settingsJson = JsonConvert.SerializeObject(connection);
            var encryptedSettings = _commonWebDependencies.ConnectionEncryption.Encrypt(settingsJson);
            var platformName = PoweredBy.Common.Helpers.DescriptionAttr((MigrationPlatformImport)platform);

            var platformConnectionEntry = new PlatformConnectionEntry
            {
                ConnectionType = PlatformConnectionType.Destination,
                CustomerId = customerId,
                Domain = domain,
                Name = domain == string.Empty
                    ? string.Format("{0} - {1}", "Destination", platformName)
                    : string.Format("{0} - {1}", domain, platformName),
                MigratedFromVersion = "Configuration",
                TestStatus = default(PlatformConnectionStatus),
                Settings = encryptedSettings,
                CreatedOn = DateTime.UtcNow,
                Tags = string.Empty,
                Platform = platform
            };

            _connectionRepository.Insert(platformConnectionEntry);

            if (configurationFiles != null)
            {
                UpdatePlatformConnectionFiles(platformConnectionEntry.Id, model, configurationFiles);
            }

            return platformConnectionEntry;
        }

        /// <summary>
        /// Writes queued project connections. Every project and connection is loaded only to trace
        /// which connections each project uses. Rows are handled in ProjectId order, and only rows
        /// with Id 0, the ones added during this run, are inserted.
        /// </summary>
        private void InsertProjectConnections(List<ProjectConnectionEntry> projectConnections)
        {
            var projects = _dataAccessDependencies.ProjectRepository.GetAll();
            var platformConnections = _connectionRepository.GetAll();

            foreach (var projectConnection in projectConnections.OrderBy(e => e.ProjectId))
            {
                var project = projects.FirstOrDefault(e => e.Id == projectConnection.ProjectId);

                if (project != null)
                {
                    var sourceConnection = platformConnections.FirstOrDefault(e => e.Id == projectConnection.SourceConnectionId);
                    var destinationConnection = platformConnections.FirstOrDefault(e => e.Id == projectConnection.DestinationConnectionId);

                    _logger.Trace(
                        "Project {0} ({1}) uses source {2} ({3}, platform {4}) and destination {5} ({6}, platform {7})",
                        project.Domain,
                        project.Id,
                        sourceConnection.Name,
                        sourceConnection.Id,
                        sourceConnection.Platform,
                        destinationConnection.Name,
                        destinationConnection.Id,
                        destinationConnection.Platform);
                }

                // Rows loaded from the repository already have an Id and are skipped, so existing
                // mappings are never inserted twice.
                if (projectConnection.Id == 0)
                {
                    _logger.Trace(
                        "Inserting project connection with source {0} and destination {1} for project {2}",
                        projectConnection.SourceConnectionId,
                        projectConnection.DestinationConnectionId,
                        projectConnection.ProjectId);

                    _projectConnectionRepository.Insert(projectConnection);
                }
            }
        }

        /// <summary>
        /// Appends a row only if the exact project, source and destination triple is not already in
        /// the list. For example, adding (P, 3, 5) twice leaves one row, while (P, 4, 5) adds a
        /// second.
        /// </summary>
        private void AddProjectConnection(
            Guid projectId,
            int sourceConnectionId,
            int destinationConnectionId,
            Guid createdBy,
            DateTime createdOn,
            List<ProjectConnectionEntry> projectConnections)
        {
            if (!projectConnections.Any(
                e => e.ProjectId == projectId
                    && e.DestinationConnectionId == destinationConnectionId
                    && e.SourceConnectionId == sourceConnectionId))
            {
                projectConnections.Add(new ProjectConnectionEntry
                {
                    ProjectId = projectId,
                    DestinationConnectionId = destinationConnectionId,
                    SourceConnectionId = sourceConnectionId,
                    CreatedBy = createdBy,
                    CreatedOn = createdOn
                });
            }
        }

        /// <summary>
        /// Casts MainSettings to the model type of the configuration's export or import platform.
        /// Several platforms share one model type, such as the three that map to
        /// ExchangeExportNewModel. Platforms without a case return null, and settings of another
        /// runtime type make the cast throw InvalidCastException.
        /// </summary>
        private object GetModelByBoxingSettings(Configuration configuration, BoxingSettings boxingSetting, bool isExport)
        {
            object model = null;

            if (isExport)
            {
                switch (configuration.MigrationPlatform)
                {
                    case MigrationPlatformExport.AzureStorage: { model = (AzureStorageExportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformExport.Box: { model = (PoweredBy.Web.Models.Configuration.BoxExportSettingsModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformExport.Dropbox: { model = (PoweredBy.Web.Models.Configuration.DropBoxExportSettingsModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.GoogleAppsMigration: { model = (GoogleAppsExportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformExport.GoogleCloudStorage: { model = (GoogleCloudStorageExportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformExport.GoogleTakeout: { model = (GoogleTakeoutExportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformExport.GoogleVault: { model = (GoogleVaultSettingsExportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.Imap: { model = (ImapExportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformExport.MailArchive: { model = (MailArchiveExportSettingsModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.Office365:
                    { model = (OfficeExportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.HostedExchange:
                        {
                            model = (HostedExchangeExportModel)boxingSetting.MainSettings;
                            break;
                        }

                    case MigrationPlatformExport.Exchange2003:
                    case MigrationPlatformExport.Exchange2007:
                    case MigrationPlatformExport.LotusNotes:
                    { model = (ExchangeExportNewModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.FileSystem: { model = (FileSystemExportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.OracleCommunications: { model = (OracleCommunicationsExportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.Pst: { model = (PstExportSettingsModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.Scalix: { model = (ScalixSettingsExportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformExport.SharePoint:
                    case MigrationPlatformExport.SharePoint2010:
                        {
                            model = (SharePointExportModel)boxingSetting.MainSettings;
                            break;
                        }

                    case MigrationPlatformExport.Zimbra: { model = (ZimbraSettingsExportModel)boxingSetting.MainSettings; break; }
                }
            }
            else
            {
                switch (configuration.MigrationPlatformImport)
                {
                    case MigrationPlatformImport.AzureStorage: { model = (AzureStorageImportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformImport.GoogleApps: { model = (GoogleAppsImportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformImport.GoogleVault: { model = (GoogleVaultImportModel)boxingSetting.MainSettings; break; }
                    case MigrationPlatformImport.GoogleCloudStorage: { model = (GoogleCloudStorageImportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformImport.Office365:
                    { model = (OfficeImportModel)boxingSetting.MainSettings; break; }

                    case MigrationPlatformImport.Exchange2010:
                    case MigrationPlatformImport.Exchange2013:
                    case MigrationPlatformImport.Exchange2007:
                    case MigrationPlatformImport.Exchange2016:
                    case MigrationPlatformImport.Exchange2019: { model = (ExchangeImportModel)boxingSetting.MainSettings; break; }
                }
            }

            return model;
        }

        /// <summary>
        /// Picks the stored configuration file with a fixed name that matches the model type.
        /// Export and import checks are separate, but a model has one type, so at most one branch
        /// finds a file. No model match, a null model or no file with that name means nothing is
        /// inserted.
        /// </summary>
        private void UpdatePlatformConnectionFiles(int connectionId, object model, IEnumerable<ConfigurationFile> configurationFiles)
        {
            PlatformConnectionFile pcf = null;

            if (model is OfficeExportModel)
            {
                var configFile = configurationFiles.Where(e => e.Name == "Office365ExportConfigV2.data").FirstOrDefault();

                pcf = GetPlatformConnectionFile(connectionId, configFile);
            }
            else if (
                model is GoogleAppsExportModel
                || model is GoogleTakeoutExportModel
                || model is GoogleVaultSettingsExportModel
                || model is GoogleCloudStorageExportModel)
            {
                var configFile = configurationFiles.Where(e => e.Name == "GoogleAppsExportConfigV2.data").FirstOrDefault();

                pcf = GetPlatformConnectionFile(connectionId, configFile);
            }

            if (model is OfficeImportModel)
            {
                var configFile = configurationFiles.Where(e => e.Name == "Office365ImportConfigV2.data").FirstOrDefault();

                pcf = GetPlatformConnectionFile(connectionId, configFile);
            }
            else if (
                model is GoogleAppsImportModel
                || model is GoogleCloudStorageImportModel
                || model is GoogleVaultImportModel)
            {
                var configFile = configurationFiles.Where(e => e.Name == "GoogleAppsImportConfigV2.data").FirstOrDefault();

                pcf = GetPlatformConnectionFile(connectionId, configFile);
            }

            // Only one can be created at a time.
            if (pcf != null)
            {
                _connectionFileRepository.Insert(pcf);
            }
        }

        /// <summary>
        /// The file's name is used both as Name and as SettingPropertyName, and its data is copied
        /// as is.
        /// </summary>
        private PlatformConnectionFile GetPlatformConnectionFile(int connectionId, ConfigurationFile configurationFile)
        {
            if (configurationFile == null)
            {
                return null;
            }

            return new PlatformConnectionFile
            {
                Name = configurationFile.Name,
                SettingPropertyName = configurationFile.Name,
                Data = configurationFile.Data,
                ConnectionId = connectionId
            };
        }

        /// <summary>
        /// Stores an error-level notification with a title in _notification; the caller hands it on
        /// through its out parameter.
        /// </summary>
        private void CreateNotification(NotificationMessage header, NotificationMessage message)
        {
            _notification = _commonWebDependencies.NotificationManager
                .CreateBuilder(_commonWebDependencies.UserInfoProvider)
                .Create(
                    header,
                    message,
                    MetaType.Automatic, // Important as we dont want to save this notification.
                    NotificationLevel.Error,
                    NotificationType.TextWithTitle);
        }

        /// <summary>
        /// Builds the full path from the temp folder and the uploaded relative path. A missing file
        /// yields an error notification with the ProjectNotFound message and a false result.
        /// </summary>
        private bool IsUploadedFileExist()
        {
            _fullConfigurationFilePath = PathUtility.CombineSafePath(
                _commonWebDependencies.LocationManager.GetTempFolder(),
                _uploadConfigurationModel.ConfigurationFilePath);

            if (!System.IO.File.Exists(_fullConfigurationFilePath))
            {
                CreateNotification(
                    NotificationMessage.Create(StringKeys.Error),
                    NotificationMessage.Create(StringKeys.ProjectNotFound)
                );

                _logger.Error("Create platform connection failed. File cannot be found '{0}'", _fullConfigurationFilePath);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the uploaded file into a fresh Configuration without starting its logger and never
        /// throws. Any failure produces a generic not-supported message, replaced by the
        /// exception's own notification key when it is a PlatformNotSupportedException carrying a
        /// non-empty key.
        /// </summary>
        private bool TryCreateConfigurationInstanceFromTemp()
        {
            try
            {
                _configuration = new Configuration();
                _configuration.Load(_fullConfigurationFilePath, initialiseLogger: false);

                return true;
            }
            catch (Exception e)
            {
                var message = NotificationMessage.Create(StringKeys.ConfigurationMigratedFromNotSupported);

                if (e is mireza.Migration.Core.PlatformNotSupportedException exception && !string.IsNullOrEmpty(exception.NotificationKey))
                {
                    message = NotificationMessage.Create(exception.NotificationKey);
                }

                CreateNotification(NotificationMessage.Create(StringKeys.Error), message);

                _logger.Error(e, "{0} file cannot be loaded", _fullConfigurationFilePath);

                return false;
            }
        }

        /// <summary>
        /// Returns the first project connection with exactly this source and destination, or null
        /// when the pair is unmapped.
        /// </summary>
        private ProjectConnectionEntry GetProjectConnection(
            PlatformConnectionEntry sourcePlatformConnectionEntry,
            PlatformConnectionEntry destinationPlatformConnectionEntry,
            IEnumerable<ProjectConnectionEntry> projectConnectionEntries)
        {
            return projectConnectionEntries.FirstOrDefault(
                // Already mapped combination.
                p => p.SourceConnectionId == sourcePlatformConnectionEntry.Id
                    && p.DestinationConnectionId == destinationPlatformConnectionEntry.Id);
        }

        /// <summary>
        /// Returns a project for an upload. Reuse is attempted only when a new project is not
        /// requested and some destination connection has the configuration's import domain and the
        /// same platform. It then walks projects linked to this destination and takes the first
        /// non-archived one. Otherwise it inserts a new project named after the import domain, made
        /// unique among the customer's projects, with the customer id as CreatedBy.
        /// </summary>
        private ProjectEntry GetProject(
            PlatformConnectionEntry destinationPlatformConnectionEntry,
            IEnumerable<PlatformConnectionEntry> destinationPlatformConnectionEntries,
            IEnumerable<ProjectConnectionEntry> projectConnectionEntries,
            Guid customerId,
            bool isCreateNewProject)
        {
            ProjectEntry project = null;

            // We found an existing destination.
            // Lets use this instead.
            // SaaS : Only 1 import and 1 export
            if (destinationPlatformConnectionEntry != null
                    && !isCreateNewProject
                    && destinationPlatformConnectionEntries.FirstOrDefault(
                       e => e.Domain.Equals(_configuration.ImportDomain)
                        && e.Platform == destinationPlatformConnectionEntry.Platform) != null)
            {
                foreach (var projectId in
                    projectConnectionEntries
                        .Where(e => e.DestinationConnectionId == destinationPlatformConnectionEntry.Id)
                        .Select(e => e.ProjectId))
                {
                    project = _apiDependencies.ProjectRepository.GetById(projectId);

                    // Archived projects are skipped by resetting to null, so if all are archived
                    // the code below creates a new project.
                    if (!project.IsArchived)
                    {
                        break;
                    }
                    else
                    {
                        project = null;
                    }
                }
            }

            if (project == null)
            {
                // Lets create a new project.
                var projectsWithCustomerId = _apiDependencies.ProjectRepository.GetProjectsByCustomerId(customerId);
                // Domain matching uses string.Equals, so it is case-sensitive.
                var anyProjectExists = projectsWithCustomerId.Any(e => e.Domain.Equals(_configuration.ImportDomain));

                var projectName = _configuration.ImportDomain;

                if (anyProjectExists)
                {
                    projectName = MakeUnique(projectsWithCustomerId, _configuration.ImportDomain);
                }

                project = new ProjectEntry
                {
                    Id = Guid.NewGuid(),
                    CustomerId = customerId,
                    Domain = projectName,
                    CreatedBy = customerId,
                    CreatedOn = DateTime.Now
                };

                _apiDependencies.ProjectRepository.Insert(project);
            }

            return project;
        }

        /// <summary>
        /// Appends "-1", "-2" and so on until no project has that domain: with "x" and "x-1" taken
        /// it returns "x-2". The counter check runs after each new candidate is built, so suffixes
        /// up to 998 are tested and a taken "x-998" throws before "x-999" is tried.
        /// </summary>
        private string MakeUnique(IEnumerable<ProjectEntry> projects, string domain)
        {
            const int MAX_SUFFIX = 999;

            var sb = new StringBuilder(domain);
            var counter = 1;

            while (projects.Any(e => e.Domain.Equals(sb.ToString())))
            {
                sb.Clear();
                sb.Append($"{domain}-{counter}");
                counter++;

                if (counter > MAX_SUFFIX)
                {
                    throw new ConfigurationException("Create failed. Too many projects with domain '{domain}'");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Points the configuration at fixed file names for each attached file before it is
        /// serialized; the export certificate path is set whenever a configuration is loaded,
        /// whether or not a file was attached.
        /// </summary>
        private void UpdateFilesPath()
        {
            if (_configFileImport != null)
            {
                _configuration.ImportGoogleCertificatePath = "PrivateKeyImport.p12";
            }

            if (_googleServiceSettingsFileImport != null)
            {
                _configuration.ImportGoogleJsonPath = "GoogleServiceSettingsImport.json";
            }

            if (_configuration != null)
            {
                _configuration.ExportGoogleCertificatePath = "PrivateKey.p12";
            }

            if (_googleServiceSettingsFile != null && _configuration != null)
            {
                _configuration.ExportGoogleJsonPath = "GoogleServiceSettings.json";
            }

            if (_pfxFile != null && _configuration != null)
            {
                _configuration.MicrosoftGraphPfxCertificatePath = "MsGraph.pfx";
            }

            if (_pfxFileExport != null && _configuration != null)
            {
                _configuration.MicrosoftGraphPfxCertificatePathExport = "MsGraphExport.pfx";
            }
        }

        /// <summary>
        /// Builds the entry for the new configuration. The upload's name is made unique first when
        /// the project already has configurations, then written into both the serialized
        /// configuration and the entry. The entry is marked as an uploaded batch type and is not
        /// inserted here.
        /// </summary>
        private ConfigurationEntry CreateConfiguration(Guid projectId)
        {
            var existingConfigurationsInProject = _apiDependencies.ConfigurationRepository.GetConfigurationsByProjectId(projectId);

            if (existingConfigurationsInProject.Any())
            {
                SetUniqueName(existingConfigurationsInProject);
            }

            var configurationId = Guid.NewGuid();

            _configuration.ConfigurationName = _uploadConfigurationModel.ConfigurationName;

            var configurationEntry = new ConfigurationEntry
            {
                Id = configurationId,
                Configuration = ConfigurationUtils.SerializeConfiguration(_configuration, configurationId),
                Description = string.Empty,
                Name = _uploadConfigurationModel.ConfigurationName,
                ProjectId = projectId,
                MigrationItemsBatchType = MigrationItemsBatchType.Uploaded
            };

            return configurationEntry;
        }

        /// <summary>
        /// Tries the name, then "-1", "-2" and so on: with "Plan" and "Plan-1" taken it picks
        /// "Plan-2". The counter stops at 1000 before "Plan-1000" is tested; if "Plan" through
        /// "Plan-999" are all taken, the name is left unchanged.
        /// </summary>
        private void SetUniqueName(IEnumerable<ConfigurationEntry> existingConfigurationsInProject)
        {
            const int MAX_SUFFIX = 1000;
            var found = false;
            int counter = 0;
            var sb = new StringBuilder(_uploadConfigurationModel.ConfigurationName);

            while (!found && counter < MAX_SUFFIX)
            {
                if (existingConfigurationsInProject.Any(e => e.Name.Equals(sb.ToString())))
                {
                    ++counter;
                    sb.Clear();
                    sb.Append($"{_uploadConfigurationModel.ConfigurationName}-{counter}");
                }
                else
                {
                    _uploadConfigurationModel.ConfigurationName = sb.ToString();

                    found = true;
                }
            }
        }

        /// <summary>
        /// Applies the configuration's license key only when the project has no license key yet, so
        /// an existing project license is never replaced.
        /// </summary>
        private void PreserveProjectLicense(ProjectEntry project)
        {
            var existingLicense = _apiDependencies.LicenseManager.GetLicenseInfo(project.Id, false).Value;

            if (existingLicense == null || string.IsNullOrEmpty(existingLicense.Key))
            {
                if (!string.IsNullOrEmpty(_configuration.LicenseKey))
                {
                    _apiDependencies.LicenseManager.UpdateLicense(project.Id, _configuration.LicenseKey);
                }
            }
        }

        /// <summary>
        /// Stores each of the six attached files that is set against the new entry; null fields are
        /// skipped by the overload below.
        /// </summary>
        private void SetConfigurationFile(ConfigurationEntry configuration, Guid customerId)
        {
            SetConfigurationFile(_configFileImport, configuration, customerId);
            SetConfigurationFile(_configFile, configuration, customerId);
            SetConfigurationFile(_pfxFile, configuration, customerId);
            SetConfigurationFile(_pfxFileExport, configuration, customerId);
            SetConfigurationFile(_exportSettingsFile, configuration, customerId);
            SetConfigurationFile(_importSettingsFile, configuration, customerId);
        }

        /// <summary>
        /// The file is linked to the entry by setting ConfigurationId before the insert; the entry
        /// must already exist for its id to be meaningful.
        /// </summary>
        private void SetConfigurationFile(ConfigurationFile configurationFile, ConfigurationEntry configurationEntry, Guid customerId)
        {
            if (configurationFile != null)
            {
                configurationFile.ConfigurationId = configurationEntry.Id;
                _apiDependencies.ConfigurationFileRepository.Insert(configurationFile, customerId, skipUpdateConfigurationFields: false);
            }
        }

        /// <summary>
        /// An empty item list returns true without touching the repository. A repository failure is
        /// logged, turned into an error notification and reported as false instead of thrown.
        /// </summary>
        private bool MigrationItemRepositoryWithContext(IEnumerable<MigrationItem> migrationItems, Guid configurationId, Guid customerId)
        {
            if (migrationItems.Count() > 0)
            {
                try
                {
                    _apiDependencies.MigrationItemRepository.SetMigrationItemsForConfiguration(configurationId, customerId, migrationItems);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Customer has no projects");

                    CreateNotification(NotificationMessage.Create(StringKeys.Error), NotificationMessage.Create(StringKeys.ConfigurationItemsCreateFailed));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each entry, it decrypts the stored settings once, then deserializes them twice: once
        /// for the stored object and once for the hash. Both are kept under the connection id.
        /// Dictionary.Add throws on a repeated id, and a null hash is stored as it is.
        /// </summary>
        private void PrepareConnections(
            IEnumerable<PlatformConnectionEntry> platformConnectionEntries,
            Dictionary<int, ConnectionsDetailsBase> connectionsCollection,
            Dictionary<int, string> hashesCollection)
        {
            foreach (var platformConnectionEntry in platformConnectionEntries)
            {
                var platformConnectionJson = _commonWebDependencies.ConnectionEncryption.Decrypt(platformConnectionEntry.Settings);

                ConnectionsDetailsBase platformSourceConnectionObject =
                    GetPlatformConnectionObject(
                        platformConnectionJson,
                        platformConnectionEntry.ConnectionType,
                        platformConnectionEntry.Platform);

                connectionsCollection.Add(platformConnectionEntry.Id, platformSourceConnectionObject);
                hashesCollection.Add(platformConnectionEntry.Id, GetPlatformConnectionHash(platformConnectionJson, platformConnectionEntry.ConnectionType, platformConnectionEntry.Platform));
            }
        }
    }
}
