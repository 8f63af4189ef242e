/*
 * Imports a legacy XML migration configuration for the current customer, creating or reusing its
 * source and destination connections, a project, the project's connection pair, a configuration
 * record and its migration items. UploadConfiguration drives the whole flow: it resolves the
 * uploaded file under the temp root, loads it, turns its settings into two connection models, and
 * hashes them to match connections the customer already stored. The private helpers pick reusable
 * records or make names unique, and the outcome is reported through the bool return and the two
 * out parameters. All records are tied to the current user's CustomerId, so every lookup and
 * insert depends on userInfoProvider returning the same user throughout a call.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Runtime.Versioning;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Common.Mappers;
using mireza.Common.Serialization.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;

using FluentValidation;

using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.Models;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment.V2.ConfigurationFactory;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models;
using PoweredBy.Domain.Utils;
using PoweredBy.Localization.V1.Labels;
using PoweredBy.Localization; // Labels

using System.IO;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public class ConfigurationUploader : IConfigurationUploader
    {
        private readonly IUserInfoProvider userInfoProvider;
        private readonly IStorageLocationManager storageLocationManager;
        private readonly ILogger<ConfigurationUploader> logger;
        private readonly IPlatformConnectionRepository platformConnectionsRepository;
        private readonly IConnectionEncryption conectionEncryption;
        private readonly IPlatformConnectionCreator platformConnectionCreator;
        private readonly IProjectRepository projectRepository;
        private readonly IProjectConnectionRepository projectConnectionRepository;
        private readonly IConfigurationRepository configurationRepository;
        private readonly IMappingService mappingService;
        private readonly IMigrationItemRepository migrationItemRepository;
        /// <summary>
        /// Built once in the constructor from the factory and reused for every upload; it is used
        /// only at the end of a successful upload to create the configuration's database.
        /// </summary>
        private readonly MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient primaryMigrationServiceClient;
        /// <summary>
        /// Supplies the CreatedOn time of new project connection entries; the new project's
        /// CreatedOn is taken from DateTime.UtcNow instead.
        /// </summary>
        private readonly TimeProvider timeProvider;
        private readonly IConnectionConfigurationHelper connectionConfigurationHelper;

        public ConfigurationUploader(
           IUserInfoProvider userInfoProvider,
           IStorageLocationManager storageLocationManager,
           ILogger<ConfigurationUploader> logger,
           IPlatformConnectionRepository platformConnectionRepository,
           IConnectionEncryption conectionEncryption,
           IPlatformConnectionCreator platformConnectionCreator,
           IProjectRepository projectRepository,
           IProjectConnectionRepository projectConnectionRepository,
           TimeProvider timeProvider,
           IConfigurationRepository configurationRepository,
           IMappingService mappingService,
           IMigrationItemRepository migrationItemRepository,
           IGrpcClientsFactory grpcClientsFactory,
           IConnectionConfigurationHelper connectionConfigurationHelper)
        {
            // The factory is checked first because the last assignment calls it to build the gRPC
            // client; any other null dependency throws before that call is reached.
            ThrowIf.Argument.IsNull(grpcClientsFactory, nameof(grpcClientsFactory));
            this.userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            this.storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.platformConnectionsRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            this.conectionEncryption = conectionEncryption ?? throw new ArgumentNullException(nameof(conectionEncryption));
            this.platformConnectionCreator = platformConnectionCreator ?? throw new ArgumentNullException(nameof(platformConnectionCreator));
            this.projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            this.projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.mappingService = mappingService ?? throw new ArgumentNullException();
            this.migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            this.connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            this.primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
        }

        /// <summary>
        /// Returns true with errorCode null and a filled result on success. On failure it returns
        /// false with result null and one of three codes: missing file, load failure, or
        /// UNKNOWN_ERROR for anything thrown after the file has loaded. Only the argument checks at
        /// the top throw to the caller.
        /// </summary>
        public bool UploadConfiguration(string configurationName, string configurationXmlFilePath, bool createNewProject, out UploadConfigurationErrorCode? errorCode, out UploadConfigurationConnectionsResult result)
        {
            // The customer id scopes every repository query below, so an empty id is rejected
            // before any file or database work.
            ThrowIf.Argument.IsEmpty(this.userInfoProvider.CurrentUser.CustomerId, nameof(this.userInfoProvider.CurrentUser.CustomerId));
            ThrowIf.Argument.IsEmpty(configurationName, nameof(configurationName));
            // The path is only null-checked here; whether it points at a real file under the temp
            // root is decided by FileExists.
            ThrowIf.Argument.IsNull(configurationXmlFilePath, nameof(configurationXmlFilePath));

            // configurationXmlPath, the resolved full path, is what gets loaded and later deleted,
            // not the raw argument.
            if (!this.FileExists(configurationXmlFilePath, out string configurationXmlPath))
            {
                errorCode = UploadConfigurationErrorCode.SPECIFIED_FILE_DOES_NOT_EXIST;
                result = null;
                return false;
            }

            Configuration configuration = new();

            try
            {
                // A load failure returns before anything is stored, and the uploaded file is left
                // in place.
                configuration.Load(configurationXmlPath, false, true);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Exception is encountered when loading configuration xml file.");
                errorCode = UploadConfigurationErrorCode.ERROR_LOADING_CONFIGURATION;
                result = null;
                return false;
            }

            try
            {
                bool isSourceConnectionDuplicate;
                int sourceConnectionId;

                bool isDestinationConnectionDuplicate;
                int destinationConnectionId;

                // Both models are built from the same loaded configuration, one for the export
                // side and one for the import side, and each gets Office 365 EWS defaults before
                // it is hashed.
                ConnectionsDetailsBase sourceConnection = this.ConvertToSourceConnection(configuration);
                ConnectionsDetailsBase destinationConnection = this.ConvertToDestinationConnection(configuration);

                // All of the customer's stored connections are read once and split by direction
                // below, so a source never matches a stored destination even when the hashes are
                // equal.
                List<PlatformConnectionEntry> existingConnections = this.platformConnectionsRepository.GetByCustomerId(userInfoProvider.CurrentUser.CustomerId).ToList();

                Dictionary<string, int> sourceConnectionsMap = this.CreateConnectionDictionary(existingConnections, PlatformProjectConnectionType.Source);
                Dictionary<string, int> destinationConnectionsMap = this.CreateConnectionDictionary(existingConnections, PlatformProjectConnectionType.Destination);

                // A hit gives the id of the first stored connection whose decrypted settings hash
                // to the same value as the uploaded model; on a miss the out id is 0 until a
                // connection is created below.
                isSourceConnectionDuplicate = sourceConnectionsMap.TryGetValue(sourceConnection.GetHash(), out sourceConnectionId);
                isDestinationConnectionDuplicate = destinationConnectionsMap.TryGetValue(destinationConnection.GetHash(), out destinationConnectionId);

                // With createNewProject set, a new source connection is created even when a
                // matching one exists, and its id replaces the matched one;
                // isSourceConnectionDuplicate still records that a match was found and is reported
                // in the result.
                if (!isSourceConnectionDuplicate || createNewProject)
                {
                    // The connection name is the domain, a dash and the platform description; for
                    // example an ExportDomain of "sales" gives "sales - " followed by the
                    // description. An empty ExportDomain falls back to the localized default
                    // label.
                    string domain = string.IsNullOrEmpty(configuration.ExportDomain) ? Labels.ProjectConfigurationSourceConnectionCreateDefaultDomainMessage : configuration.ExportDomain;

                    sourceConnectionId =
                        this.platformConnectionCreator.CreateSourceConnectionFromLegacyModel(
                            $"{domain} - {configuration.MigrationPlatform.GetDescription()}",
                            configuration.MigrationPlatform,
                            sourceConnection);
                }

                // Same rule as the source side, using the import domain and import platform.
                if (!isDestinationConnectionDuplicate || createNewProject)
                {
                    string domain = string.IsNullOrEmpty(configuration.ImportDomain) ? Labels.ProjectConfigurationDestinationConnectionCreateDefaultDomainMessage : configuration.ImportDomain;
                    destinationConnectionId = this.platformConnectionCreator.CreateDestinationConnectionFromLegacyModel(
                        $"{domain} - {configuration.MigrationPlatformImport.GetDescription()}",
                        configuration.MigrationPlatformImport,
                        destinationConnection
                    );
                }

                Guid projectId = Guid.Empty;

                // A matching project is looked for only when the destination connection already
                // existed; otherwise the search is skipped and
                // foundMigrationProjectWithConnectionsExisting stays false.
                bool foundMigrationProjectWithConnectionsExisting = isDestinationConnectionDuplicate && this.FindProjectConnection(destinationConnectionId, out projectId);

                // A new project is made when the caller asks for one or when no complete,
                // non-archived project uses the destination connection; otherwise projectId is the
                // one FindProjectConnection returned.
                if (createNewProject || !foundMigrationProjectWithConnectionsExisting)
                {
                    // Project names are compared through their Domain values, and the new
                    // project's Domain is ImportDomain made unique among them, without the
                    // default-label fallback used for connection names.
                    HashSet<string> existingProjectNames = this.projectRepository.GetProjectsByCustomerId(this.userInfoProvider.CurrentUser.CustomerId).Select(project => project.Domain).ToHashSet();
                    ProjectEntry project = new ProjectEntry()
                    {
                        Id = Guid.NewGuid(),
                        CustomerId = userInfoProvider.CurrentUser.CustomerId,
                        Domain = this.ResolveConflictingName(configuration.ImportDomain, existingProjectNames),
                        CreatedBy = userInfoProvider.CurrentUser.CustomerId,
                        CreatedOn = DateTime.UtcNow,
                        IsArchived = false,
                        MarkedForDeletion = false,
                        IncompleteConnections = true
                    };

                    this.projectRepository.Insert(project);

                    projectId = project.Id;
                }

                // Looks for an existing entry in the chosen project that pairs exactly this source
                // and this destination. A project created just above has none, so a new entry is
                // always inserted for it.
                ProjectConnectionEntry projectConnection = this.projectConnectionRepository.GetProjectConnectionsByProjectId(projectId)
                    .ToList()
                    .FirstOrDefault(pc => pc.SourceConnectionId == sourceConnectionId && pc.DestinationConnectionId == destinationConnectionId);

                int projectConnectionId = 0;

                if (projectConnection == null)
                {
                    ProjectConnectionEntry connection = new()
                    {
                        ProjectId = projectId,
                        SourceConnectionId = sourceConnectionId,
                        DestinationConnectionId = destinationConnectionId,
                        CreatedBy = userInfoProvider.CurrentUser.CustomerId,
                        CreatedOn = timeProvider.GetUtcNow().DateTime
                    };

                    this.projectConnectionRepository.Insert(connection);

                    // The id is read after Insert, so it is the value the entry holds once the
                    // repository has stored it.
                    projectConnectionId = connection.Id;
                }
                else
                {
                    projectConnectionId = projectConnection.Id;
                }

                // Names are checked only within the chosen project, so the same configuration name
                // may exist in other projects.
                HashSet<string> existingConfigurationsNames = this.configurationRepository.GetConfigurationsByProjectId(projectId, false).Select(project => project.Name).ToHashSet();

                Guid configurationId = Guid.NewGuid();

                // The first stored XML is the uploaded configuration as loaded; it is replaced
                // below when both connection ids are set.
                ConfigurationEntry configurationEntry = new ConfigurationEntry()
                {
                    Id = configurationId,
                    ProjectId = projectId,
                    Name = this.ResolveConflictingName(configurationName, existingConfigurationsNames),
                    Description = string.Empty,
                    Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configurationId),
                    ConfigurationType = ConfigurationType.UploadLegacyConfiguration,
                    SourceConnectionId = sourceConnectionId,
                    DestinationConnectionId = destinationConnectionId,
                    MigrationItemsBatchType = MigrationItemsBatchType.SplitMigration
                };

                this.configurationRepository.Insert(configurationEntry, this.userInfoProvider.CurrentUser.UserId);

                // The ids come from creation or from the customer's stored connections. When both
                // are positive, the stored connection settings and files are merged into the
                // configuration and the entry is re-serialized and updated, so the saved XML
                // reflects the connection records and not only the uploaded file.
                if (configurationEntry.SourceConnectionId > 0 && configurationEntry.DestinationConnectionId > 0)
                {
                    Configuration cfg = this.connectionConfigurationHelper.MergeConnectionsToConfiguration(
                        configurationEntry.SourceConnectionId.GetValueOrDefault(),
                        configurationEntry.DestinationConnectionId.GetValueOrDefault(),
                        this.userInfoProvider.CurrentUser.CustomerId,
                        configurationEntry.Id);

                    this.connectionConfigurationHelper.MergeConnectionFiles(
                        configurationEntry.SourceConnectionId.GetValueOrDefault(),
                        configurationEntry.DestinationConnectionId.GetValueOrDefault(),
                        configurationEntry.Id);

                    // The configuration id is passed again so the re-serialized XML is tied to the
                    // same entry as the first version.
                    configurationEntry.Configuration = ConfigurationUtils.SerializeConfiguration(cfg, configurationEntry.Id);
                    this.configurationRepository.Update(configurationEntry, this.userInfoProvider.CurrentUser.UserId);
                }

                // The uploaded file is deleted only after the configuration entry is saved; a
                // throw in any earlier step leaves the file on disk.
                this.storageLocationManager.DeleteFile(configurationXmlPath);

                // Every user configuration in the file becomes one migration item through the
                // mapping service; the repository is called only when at least one item exists.
                List<MigrationItem> migrationItems = configuration.UserConfigurations.Select(userConfiguration => mappingService.Map<UserConfiguration, MigrationItem>(userConfiguration)).ToList();
                if (migrationItems.Count > 0)
                {
                    this.migrationItemRepository.SetMigrationItemsForConfiguration(
                        configurationEntry.Id,
                        this.userInfoProvider.CurrentUser.UserId,
                        migrationItems,
                        overwrite: true // a legacy upload replaces the items: the repository's one overload has no fromLegacyUpload/createDatabases flags (the configuration's databases are made when it is migrated)
                    );
                }

                result = new UploadConfigurationConnectionsResult
                {
                    ProjectId = projectId,
                    ConfigurationId = configurationEntry.Id,
                    SourceConnectionId = sourceConnectionId,
                    DestinationConnectionId = destinationConnectionId,
                    ProjectConnectionId = projectConnectionId,
                    GoDirectlyToBatchScreen = projectConnection != null || foundMigrationProjectWithConnectionsExisting,
                    IsExistingDestinationConnection = isDestinationConnectionDuplicate,
                    IsExistingSourceConnection = isSourceConnectionDuplicate
                };

                // This runs after the result has been built. If it throws, the catch below clears
                // the result and reports UNKNOWN_ERROR, and nothing in this method removes the
                // records already inserted.
                this.primaryMigrationServiceClient.CreateDatabase(configurationEntry.Id.ToString(), userInfoProvider.CurrentUser.CustomerId.ToString(), false);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "An error has occurred during the upload of the configuration file.");
                errorCode = UploadConfigurationErrorCode.UNKNOWN_ERROR;
                result = null;
                return false;
            }

            errorCode = null;
            return true;
        }

        /// <summary>
        /// Searches the customer's complete, non-archived project connection summaries for any
        /// project that has a connection pair using this destination. When several projects match,
        /// the first in repository order is returned. The list holds project ids despite its name.
        /// </summary>
        private bool FindProjectConnection(int destinationConnectionId, out Guid projectId)
        {
            List<Guid> sourceConnectionId = this.projectConnectionRepository
                .GetProjectConnectionSummaries(
                    this.userInfoProvider.CurrentUser.CustomerId,
                    isIncomplete: false,
                    isArchived: false)
                .Where(connectionSummary => connectionSummary.Connections.Exists(conn => conn.DestinationConnection?.Id == destinationConnectionId))
                .Select(c => c.ProjectId)
                .ToList();

            if (sourceConnectionId.Any())
            {
                projectId = sourceConnectionId.FirstOrDefault();
                return true;
            }

            projectId = Guid.Empty;
            return false;
        }

        /// <summary>
        /// Returns the name unchanged when it is free. Otherwise each pass appends an opening
        /// parenthesis and the counter i to the original name, never to the previous candidate, and
        /// checks it on the next pass. If the loop ends without a free candidate, it throws with
        /// the localized too-many-conflicts message.
        /// </summary>
        private string ResolveConflictingName(string name, HashSet<string> excludePassword)
        {
            string resolvedName = name;

            for (int i = 1; i <= 1000; i++)
            {
                if (excludePassword.Contains(resolvedName))
                {
                    resolvedName = name + "(" + i.ToString();
                }
                else
                {
                    return resolvedName;
                }
            }

            throw new CsvHelper.Configuration.ConfigurationException(Labels.ProjectConfigurationTooManyConflictsMessage);
        }

        /// <summary>
        /// Builds a hash-to-id map of the customer's stored connections in one direction. The hash
        /// comes from the decrypted settings read back into a connection model, so it can be
        /// compared with the hash of a model built from an uploaded file.
        /// </summary>
        private Dictionary<string, int> CreateConnectionDictionary(List<PlatformConnectionEntry> existingConnections, PlatformProjectConnectionType platformProjectConnectionType)
        {
            Dictionary<string, int> connectionDictionary = new Dictionary<string, int>();
            // The stored connection type names the direction the same way (Source, Destination).
            var connectionType = (PlatformConnectionType)Enum.Parse(typeof(PlatformConnectionType), platformProjectConnectionType.ToString());

            // Only connections of the requested direction are decoded.
            var duplicatedConnections = existingConnections.Where(existingConnection => existingConnection.ConnectionType == connectionType).ToList();
            foreach (PlatformConnectionEntry existingConnection in duplicatedConnections)
            {
                ConnectionsDetailsBase viewModelFromJson = ConnectionConfigurationHelper.GetConnectionViewModelFromJson(
                    this.conectionEncryption.Decrypt(existingConnection.Settings),
                    connectionType,
                    existingConnection.Platform);

                // A stored connection whose settings cannot be read into a model is logged and
                // left out, so it can never count as a match.
                if (viewModelFromJson == null)
                {
                    this.logger.LogWarning("Could not find duplicated connection, failed to deserialize the connection settings.");
                    continue;
                }

                string hash = viewModelFromJson.GetHash();

                // TryAdd keeps the first id seen for a hash; later stored connections with
                // identical settings are ignored and never returned as matches.
                _ = connectionDictionary.TryAdd(hash, existingConnection.Id);
            }

            return connectionDictionary;
        }

        /// <summary>
        /// Starts from the empty model for the export platform, stamps the platform and direction,
        /// then copies the configuration's values into it. The direction must be set before the
        /// merge and the defaults because both work on this model.
        /// </summary>
        private ConnectionsDetailsBase ConvertToSourceConnection(Configuration config)
        {
            PlatformConnectionType connectionType = PlatformConnectionType.Source;
            ConnectionsDetailsBase sourceConnection = ConnectionConfigurationHelper.GetEmptyConnectionModelByType(connectionType, (int)config.MigrationPlatform);
            sourceConnection.Platform = (int)config.MigrationPlatform;
            sourceConnection.ConnectionType = connectionType;

            ConnectionConfigurationHelper.MergeConfigurationToConnection(config, sourceConnection);
            SetEwsDefaultsIfOffice365(sourceConnection);

            return sourceConnection;
        }

        /// <summary>
        /// Mirror of the source conversion, using the import platform and the Destination
        /// direction.
        /// </summary>
        private ConnectionsDetailsBase ConvertToDestinationConnection(Configuration config)
        {
            PlatformConnectionType connectionType = PlatformConnectionType.Destination;
            ConnectionsDetailsBase sourceConnection = ConnectionConfigurationHelper.GetEmptyConnectionModelByType(connectionType, (int)config.MigrationPlatformImport);
            sourceConnection.Platform = (int)config.MigrationPlatformImport;
            sourceConnection.ConnectionType = connectionType;

            ConnectionConfigurationHelper.MergeConfigurationToConnection(config, sourceConnection);
            SetEwsDefaultsIfOffice365(sourceConnection);

            return sourceConnection;
        }

        /// <summary>
        /// Applies only to Office connection models. A Custom plan keeps whatever URLs the
        /// configuration supplied. Every other plan has its EWS URL overwritten, the China endpoint
        /// for China21Vianet and the global one otherwise, and its autodiscovery URL set.
        /// </summary>
        private static void SetEwsDefaultsIfOffice365(ConnectionsDetailsBase connection)
        {
            if (connection is not ConnectionDetailsOfficeModel office)
            {
                return;
            }

            if (office.Office365PlanOption == O365Plan.Custom)
            {
                return;
            }

            office.DirectEwsUrl = office.Office365PlanOption == O365Plan.China21Vianet
                ? O365Urls.O365ChinaEws
                : O365Urls.O365GlobalEws;

            office.AutoDiscoveryUrl = O365Urls.AutoDiscoveryService;
        }

        private bool FileExists(string configurationXmlFilePath, out string fullPath)
        {
            // The shared Temp root (no new per-call subfolder), where uploads are placed.
            string uploadPath = this.storageLocationManager.GetTempFolder(generateSubDirectory: false);
            // The caller's path is resolved against the temp root, and this full path is handed
            // back for loading and later deletion.
            fullPath = FileHelper.GetSafeFullPath(uploadPath, configurationXmlFilePath);

            return File.Exists(fullPath);
        }
    }
}
