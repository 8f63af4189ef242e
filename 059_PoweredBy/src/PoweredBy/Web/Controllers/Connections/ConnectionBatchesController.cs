/*
 * Serves the authenticated web API for migration batches. It creates project connections and batch
 * configurations, reports a project's batches grouped by source connection, and manages the
 * migration items of the current batch: listing with sort, filter and paging, type and flag
 * changes, file import, deletion, and copying into new batches. Most actions load the current
 * batch's ConfigurationEntry, check that it still has both connection ids, and cast those
 * connections' platforms to the export and import enums to look up allowed item types and columns.
 * Item lists are cached under a key built from the configuration id, and every action that changes
 * items removes that key so the next read reloads. Remote work goes through the service caller to
 * the tools and primary migration clients, and each action turns exceptions into a logged, audited
 * error notification instead of throwing.
 */
namespace PoweredBy.Web.Controllers.Connections
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web.Http;
    using AutoMapper;
    using PoweredBy.Common.Extensions;
    using MelveVia.Grpc.Common;
    using MelveVia.Grpc.Common.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;
    using MelveVia.Grpc.Clients.Interfaces;
    using mireza.Common;
    using mireza.Common.Configs;
    using mireza.Common.Extensions;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Attributes;
    using mireza.Migration.Core.Enums;
    using DataAccess.Models;
    using DataAccess.Repositories.Interfaces;
    using Domain.ConfigurationManagment;
    using Domain.Interfaces;
    using Domain.Localization;
    using Domain.Models.EmailNotifications;
    using Domain.Models.Notification;
    using Domain.Platforms;
    using Domain.UsersExport;
    using Domain.Utils;
    using Microsoft.Ajax.Utilities;
    using NLog;
    using PoweredBy.Common;
    using PoweredBy.Common.Notification;
    using PoweredBy.Common.User;
    using PoweredBy.Localization;
    using PoweredBy.MigrationInterface;
    using PoweredBy.Web.Common;
    using PoweredBy.Web.Helpers;
    using PoweredBy.Web.Models;
    using PoweredBy.Web.Models.Connections.Batches;
    using PoweredBy.Web.Models.Notifications;
    using PoweredBy.Web.Models.Projects;
    using PoweredBy.Web.Models.Users;
    using PoweredBy.Web.Utils;
    using PoweredBy.Common.Models;
    using Newtonsoft.Json;
    using Constants = PoweredBy.Web.Common.Constants;

    /// <summary>
    /// Every action needs an authenticated caller, and each one also carries AuthorizeAction and
    /// AuditAction attributes whose audit keys match the keys used in its catch blocks.
    /// </summary>
    [Authorize]
    public class ConnectionBatchesController : BaseApiController
    {
        /// <summary>
        /// A single shared logger for all instances; every catch block writes the exception here
        /// before building its error response.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ConnectionBatchesController));
        private readonly IPlatformConnectionRepository _connectionRepository;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly IConfigControllerDependencies _configControllerDependencies;
        private readonly ICacheProvider _cacheProvider;
        /// <summary>
        /// Wraps every remote call made by this controller, whether to the tools client or the
        /// primary migration client; ServiceCommunicationException, caught separately by several
        /// actions, is the failure surfaced through these calls.
        /// </summary>
        private readonly IServiceCaller _serviceCaller;
        private readonly IToolsService _toolsService;
        /// <summary>
        /// Built from the gRPC factory in the constructor; used to create batch databases, read
        /// migration process states, read the environment scan state and list running migrations.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IUserManager _userManager;
        private readonly ICommonWebDependencies _commonDependencies;
        private readonly IEmailNotificationsManager _emailNotificationManager;
        private readonly IProjectRepository _projectRepository;
        private readonly IMigrationReadinessHelper _migrationReadinessHelper;
        /// <summary>
        /// Taken from the common dependencies instead of being injected on its own;
        /// GetWizardBatchModel reads its dummy platform flag.
        /// </summary>
        private readonly IFeaturesConfiguration _featuresConfiguration;
        /// <summary>
        /// Maps a sortable column name sent by the grid to the UserModel property used as the sort
        /// key; filled once by InitDictionaries and read by GetUsers.
        /// </summary>
        private Dictionary<string, Func<UserModel, object>> _filterNameToSortingValue;

        /// <summary>
        /// Resolves every dependency up front, so a controller that gets built always has all its
        /// services set, and builds the two gRPC clients from the factory.
        /// </summary>
        public ConnectionBatchesController(
            IPlatformConnectionRepository connectionRepository,
            IConfigControllerDependencies configControllerDependencies,
            IDataAccessDependencies dataAccessDependencies,
            IProjectConnectionRepository projectConnectionRepository,
            ICacheProvider cacheProvider,
            IServiceCaller serviceCaller,
            IGrpcClientsFactory grpcClientsFactory,
            IConnectionConfigurationHelper connectionConfigurationHelper,
            IUserManager userManager,
            ICommonWebDependencies commonDependencies,
            IEmailNotificationsManager emailNotificationManager,
            IProjectRepository projectRepository,
            IMigrationReadinessHelper migrationReadinessHelper)
            : base(commonDependencies)
        {
            // Each injected service is null-checked and stored; any missing one stops construction
            // with ArgumentNullException naming that parameter.
            this._commonDependencies = commonDependencies ?? throw new ArgumentNullException(nameof(commonDependencies));
            this._userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this._configControllerDependencies = configControllerDependencies ??
                                                 throw new ArgumentNullException(nameof(configControllerDependencies));
            this._dataAccessDependencies = dataAccessDependencies ??
                                           throw new ArgumentNullException(nameof(dataAccessDependencies));
            this._cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            this._serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            this._projectConnectionRepository = projectConnectionRepository ??
                                                throw new ArgumentNullException(nameof(projectConnectionRepository));
            this._connectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
            this._connectionConfigurationHelper = connectionConfigurationHelper ??
                                                  throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            this._emailNotificationManager = emailNotificationManager ??
                                             throw new ArgumentNullException(nameof(emailNotificationManager));
            this._projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            this._migrationReadinessHelper = migrationReadinessHelper ??
                                             throw new ArgumentNullException(nameof(migrationReadinessHelper));
            // Read straight from commonDependencies, which the line above has already
            // null-checked.
            this._featuresConfiguration = commonDependencies.FeaturesConfiguration;

            // The factory itself is not stored, so it is checked by hand before its two Build
            // calls; without this check a null factory would fail with a NullReferenceException
            // instead.
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }

            this._toolsService = grpcClientsFactory.BuildToolsClientService();
            this._primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
            // Must run in the constructor because GetUsers reads the dictionary without checking
            // it for null.
            this.InitDictionaries();
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Create_Project_Connection_Action")]
        public NotificationActionResult<AddProjectConnectionModel> CreateProjectConnection([FromBody] NewProjectConnectionModel data)
        {
            try
            {
                // Missing data or an empty project id gets the generic server error with no log
                // entry; a project id that is not a valid Guid makes Guid.Parse throw, which the
                // catch turns into the same error.
                if (data == null || string.IsNullOrEmpty(data.ProjectId))
                {
                    return this.CreateErrorResponse<AddProjectConnectionModel>(
                        ServerErrorTitleKey,
                        ServerErrorMessageKey);
                }

                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                var projectId = Guid.Parse(data.ProjectId);
                // The project is loaded only so its Id can be returned; the insert itself uses the
                // parsed projectId.
                var project = this._dataAccessDependencies.ProjectRepository.GetById(projectId);

                var projectConnection = new ProjectConnectionEntry
                {
                    CreatedBy = userInfo.UserId,
                    CreatedOn = DateTime.UtcNow,
                    DestinationConnectionId = data.DestinationConnectionId,
                    SourceConnectionId = data.SourceConnectionId,
                    ProjectId = projectId,
                };

                this._projectConnectionRepository.Insert(projectConnection);

                // ProjectConnectionId is read after Insert, so it holds whatever id the repository
                // left on the entry.
                var returnValues = new AddProjectConnectionModel
                {
                    ProjectId = project.Id,
                    ProjectConnectionId = projectConnection.Id,
                };

                return this.CreateSuccessResponse(returnValues);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Create_Project_Connection_Action", ex);
                return this.CreateErrorResponse<AddProjectConnectionModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Create_Project_Connection_Configuration_Action")]
        public NotificationActionResult<AddProjectModel> CreateConnectionProjectConfiguration(
            [FromBody] ConnectionsProjectConfigurationModel data)
        {
            Configuration configuration;

            try
            {
                // Each required field is checked on its own so the warning log names the missing
                // one; the caller always gets the same generic error either way.
                if (data == null)
                {
                    Logger.Warn("data is null");
                    return this.CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                if (string.IsNullOrEmpty(data.ProjectId))
                {
                    Logger.Warn("data.ProjectId is null");
                    return this.CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                if (string.IsNullOrEmpty(data.BatchName))
                {
                    Logger.Warn("data.ConfigurationName is null");
                    return this.CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                if (data.SourceConnectionId == null)
                {
                    Logger.Warn("data.SourceConnectionId is null");
                    return this.CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                if (data.DestinationConnectionId == null)
                {
                    Logger.Warn($"data.DestinationConnectionId is null");
                    return this.CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // An invalid project id string throws here and ends in the generic catch.
                var projectId = Guid.Parse(data.ProjectId);
                var project = this._dataAccessDependencies.ProjectRepository.GetById(projectId);
                var sourcePlatform = this._connectionRepository.GetById(data.SourceConnectionId.Value);
                var destinationPlatform = this._connectionRepository.GetById(data.DestinationConnectionId.Value);

                configuration = new Configuration();

                if (data.MigrationPhase.HasValue)
                {
                    configuration.MigrationPhase = data.MigrationPhase.Value;
                }

                // The new Guid is the identity of the batch everywhere below: entry id,
                // serialization key, ApplicationName, database name and file target.
                var configurationId = Guid.NewGuid();
                // The request is built only to obtain the caller's CustomerId for the merge; the
                // false overwrite flag has no effect here.
                var request = MigrationRequestHelper.BuildImportMigrationItemsFromSourceRequest(
                    this.Dependencies.UserContext,
                    configurationId,
                    false);

                configuration = this._connectionConfigurationHelper.MergeConnectionsToConfiguration(
                    sourcePlatform.Id,
                    destinationPlatform.Id,
                    request.CustomerId,
                    configurationId);

                // When the merged settings turn on centralised logging, tracing is raised to
                // Verbose.
                if (configuration.CentralisedLogging)
                {
                    configuration.TraceLevel = DebugLevel.Verbose;
                }

                // The batch configuration carries this web application's own database connection
                // string and provider, and is marked as a multi-server migration.
                configuration.SqlConnectionString = this._dependencies.ConnectionFactory.ConnectionString;
                configuration.DatabaseProvider = this._dependencies.ConnectionFactory.DatabaseProvider;
                configuration.MultiServerMigration = true;
                // ApplicationName is the configuration id as a string, the same value the
                // delete-spaces and clear-history requests below send as ApplicationName.
                configuration.ApplicationName = Convert.ToString(configurationId);

                var configurationEntry = new ConfigurationEntry
                {
                    Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configurationId),
                    Id = configurationId,
                    Description = string.Empty,
                    Name = data.BatchName,
                    ProjectId = project.Id,
                    SourceConnectionId = sourcePlatform.Id,
                    DestinationConnectionId = destinationPlatform.Id,
                    Status = "Status_Created",
                    MigrationItemsBatchType = data.MigrationItemsBatchType,
                    MigrationPhase = data.MigrationPhase,
                    Tags = data.Tags
                };
                
                // The entry must be stored before the database request and the file merge below,
                // which both refer to it by id.
                this._dataAccessDependencies.ConfigurationRepository.Insert(
                    configurationEntry,
                    userId: this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);

                // The database is named by the configuration id and tied to the current user's
                // customer id; the call goes through the service caller like every other remote
                // call.
                this._serviceCaller.SendMessage<Task>(()=> _primaryMigrationServiceClient.CreateDatabase(configurationEntry.Id.ToString(), _configControllerDependencies.CommonDependencies.UserInfoProvider
                    .CurrentUser.CustomerId.ToString(),false));
                
                // Copies the connection files of both connections onto the new configuration id,
                // after the entry exists.
                this._connectionConfigurationHelper.MergeConnectionFiles(
                    sourcePlatform.Id,
                    destinationPlatform.Id,
                    configurationId);

                var returnValues = new AddProjectModel { ProjectId = project.Id, ConfigurationId = configurationEntry.Id };

                return this.CreateSuccessResponse(returnValues);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Create_Project_Connection_Configuration_Action", ex);
                return this.CreateErrorResponse<AddProjectModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Edit_Project_Connection_Configuration_Action")]
        public NotificationActionResult UpdateConnectionProjectConfiguration(
            [FromBody] EditBatchConfigModel data)
        {
            try
            {
                if (data == null)
                {
                    Logger.Warn("data is null");
                    return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // An empty name is refused before any repository access.
                if (string.IsNullOrEmpty(data.BatchName))
                {
                    Logger.Warn("data.ConfigurationName is null");
                    return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                var configurationEntry = this._dataAccessDependencies.ConfigurationRepository.GetById(data.ConfigurationId);
                configurationEntry.Name = data.BatchName;
                configurationEntry.Tags = data.Tags;
                configurationEntry.MigrationPhase = data.Phase;
                // The change is saved with the current user's id as the updating user.
                this._dataAccessDependencies.ConfigurationRepository.Update(
                    configurationEntry,
                    userId: this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);

                return this.CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Edit_Project_Connection_Configuration_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
        
        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Project_Connection_Batches_Overview_Data_Action")]
        public NotificationActionResult<ProjectConnectionBatchesOverviewModel> GetProjectConnectionBatchesOverviewData()
        {
            var returnValues = new ProjectConnectionBatchesOverviewModel();

            try
            {
                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                Guid customerId = userInfo.CustomerId;
                Guid projectId = userInfo.ConfigurationInfo.ProjectId;
                var overviewData = this._projectConnectionRepository.GetProjectConnectionOverviewData(projectId, customerId);
                // A project with no connection rows gets a success response with an empty model,
                // not an error.
                if (overviewData == null || !overviewData.Any())
                {
                    return this.CreateSuccessResponse(returnValues);
                }
                var connectionSources = new List<ProjectConnectionSourceModel>();

                // Only the first row's destination values are used for the whole overview.
                ProjectConnectionBatchesOverviewEntry firstRow = overviewData.First();
                var platformDestination = (MigrationPlatformImport) firstRow.DestinationPlatformId;
                var destination = PoweredBy.Common.Helpers.DescriptionAttr(platformDestination);

                returnValues.ProjectName = firstRow.ProjectName;
                returnValues.ProjectId = projectId;
                returnValues.DestinationPlatformName = destination;
                returnValues.DestinationDomain = firstRow.DestinationDomain;
                returnValues.DestinationConnectionId = firstRow.DestinationConnectionId;
                returnValues.DestinationConnectionName = firstRow.DestinationName;

                // Rows are ordered by source platform id and then by source name before the
                // distinct connection ids are taken, which decides the order of the sources in the
                // response.
                var uniqueSources = overviewData
                    .OrderBy(q => q.SourcePlatformId)
                    .ThenBy(q => q.SourceName)
                    .Select(q => q.SourceConnectionId)
                    .Distinct();

                // Both remote reads happen once here and are shared by every source below, so one
                // overview makes two service calls however many sources it has.
                var environmentScanOngoingStates = this._serviceCaller.SendMessage(this.GetRunningOverallMigration);
                var scanStatus = this._serviceCaller.SendMessage(() => this._primaryMigrationServiceClient.GetEnvironmentScanState().Result);

                foreach (var uniqueSource in uniqueSources)
                {
                    // The full row set is filtered per source, so a project with S sources and R
                    // rows makes S passes over R rows.
                    IEnumerable<ProjectConnectionBatchesOverviewEntry> boundedData =
                        overviewData.Where(e => e.SourceConnectionId == uniqueSource);
                    ProjectConnectionSourceModel source = this.BuildProjectConnectionSourceModel(
                        boundedData,
                        environmentScanOngoingStates,
                        scanStatus,
                        projectId);
                    // Allowed actions come from the mapped source and destination platforms,
                    // converted from the export and import enums into the platform types
                    // BuildAllowedActionsModel takes.
                    source.AllowedActions = this.BuildAllowedActionsModel(
                        PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(source.SourcePlatform),
                        PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(platformDestination));

                    if (source != null)
                    {
                        connectionSources.Add(source);
                    }
                }

                returnValues.ProjectConnectionSources = connectionSources;
                return this.CreateSuccessResponse(returnValues);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Project_Connection_Batches_Overview_Data_Action", ex);
                return this.CreateErrorResponse<ProjectConnectionBatchesOverviewModel>(
                    ServerErrorTitleKey,
                    ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Wizard_Batch_Model_Action")]
        public NotificationActionResult<WizardBatchModel> GetWizardBatchModel(Guid configurationId)
        {
            try
            {
                var returnValues = new WizardBatchModel();
                var projectBatchEntry =
                    this._dataAccessDependencies.ConfigurationRepository
                        .GetProjectConnectionBatchWizardEntry(configurationId);
                // A missing wizard row is raised as an exception so the single catch below logs
                // and audits it.
                if (projectBatchEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {configurationId} was not found.");
                }

                // A source platform value of 999 is refused unless FeatureDummyPlatformEnabled is
                // true.
                if (this._featuresConfiguration.FeatureDummyPlatformEnabled == false && projectBatchEntry.SourcePlatform == 999)
                {
                    throw new InvalidOperationException("The dummy platform feature was not enabled");
                }
                
                returnValues.ProjectName = projectBatchEntry.ProjectName;
                returnValues.BatchName = projectBatchEntry.BatchName;
                returnValues.SourceDomain = projectBatchEntry.SourceDomain;
                returnValues.DestinationDomain = projectBatchEntry.DestinationDomain;
                returnValues.DestinationConnectionId = projectBatchEntry.DestinationConnectionId;
                returnValues.DestinationConnectionName = projectBatchEntry.DestinationConnectionName;
                returnValues.SourceConnectionId = projectBatchEntry.SourceConnectionId;
                returnValues.SourceConnectionName = projectBatchEntry.SourceConnectionName;
                // Icons are read from the PlatformIconAttribute on the enum value; a value without
                // the attribute gives a null icon.
                returnValues.SourcePlatformIcon = this.GetImage((MigrationPlatformExport)projectBatchEntry.SourcePlatform);
                returnValues.DestinationPlatformIcon = this.GetImage((MigrationPlatformImport)projectBatchEntry.DestinationPlatform);
                returnValues.SourcePlatformId = projectBatchEntry.SourcePlatform;
                returnValues.DestinationPlatformId = projectBatchEntry.DestinationPlatform;
                returnValues.ProjectId = projectBatchEntry.ProjectId;
                returnValues.ConfigurationId = configurationId;
                returnValues.ItemsBatchType = projectBatchEntry.MigrationItemsBatchType;
                // Readiness support is decided by the helper from the same two platforms cast to
                // the export and import enums.
                returnValues.IsReadinessSupported = this._migrationReadinessHelper.IsReadinessScanSupported(
                    (MigrationPlatformExport)projectBatchEntry.SourcePlatform,
                    (MigrationPlatformImport)projectBatchEntry.DestinationPlatform);

                var state = this._serviceCaller.SendMessage(() => this._primaryMigrationServiceClient.GetMigrationProcessState(configurationId.ToString()).Result);
                // These four states are the same ones BuildProjectConnectionSourceModel shows as
                // Window_Progress; every other state, including NotConfigured, counts as not in
                // progress.
                returnValues.MigrationIsInProgress = state == MigrationProcessState.LoadingItems ||
                                                     state == MigrationProcessState.SettingUpServer ||
                                                     state == MigrationProcessState.Queued ||
                                                     state == MigrationProcessState.CheckingState;
                return this.CreateSuccessResponse(returnValues);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Wizard_Batch_Model_Action", ex);
                return this.CreateErrorResponse<WizardBatchModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Run_Import_Migration_Items_From_Source_Action")]
        public NotificationActionResult ImportUsersFromSource(Guid configurationId, bool overwrite)
        {
            try
            {
                // The start notification is created before the configuration is looked up, and it
                // is what the success response returns.
                var importStartedMessage = this.PublishCustomerInfoNotification(
                    NotificationMessage.Create(
                        "Notification_ImportUsersFromSource_Start"),
                    NotificationMessage.Create(
                        "Notification_ImportUsersFromSource_Start_Detail",
                        this.Dependencies.ConfigurationProvider.CurrentConfigurationName));
                var configurationEntry =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {configurationId} for customer {this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId} was not found.");
                }

                // Must pass before the .Value reads on the two nullable connection ids below.
                this.ValidateConfigurationHasSourceAndDestination(configurationEntry);

                // Here the overwrite flag from the caller is carried in the request that the tools
                // service runs.
                var request = MigrationRequestHelper.BuildImportMigrationItemsFromSourceRequest(
                    this.Dependencies.UserContext,
                    configurationId,
                    overwrite);

                // The configuration is rebuilt from the current connection settings rather than
                // read from the stored entry.
                var configuration = this._connectionConfigurationHelper.MergeConnectionsToConfiguration(
                    configurationEntry.SourceConnectionId.Value,
                    configurationEntry.DestinationConnectionId.Value,
                    request.CustomerId,
                    configurationId);

                // Saves the rebuilt configuration before the import starts, so the import works
                // with the refreshed settings.
                this.UpdateConfiguration(configurationEntry, configuration);

                this._connectionConfigurationHelper.MergeConnectionFiles(
                    configurationEntry.SourceConnectionId.Value,
                    configurationEntry.DestinationConnectionId.Value,
                    configurationId);

                // Only asks for the import through the service caller; it does not wait for the
                // items.
                this._serviceCaller.SendMessage(() => this._toolsService.RunImportMigrationItems(request));

                // Drops the cached item list so the next grid read reloads rather than showing
                // pre-import rows.
                this.CleanSelectedFiltersCache(configurationId);

                return this.CreateSuccessResponse(importStartedMessage);
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, Constants.NotificationImportServiceCommunicationError);
                this.Dependencies.AuditManager.AuditError("Audit_Run_Import_Migration_Items_From_Source_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Run_Import_Migration_Items_From_Source_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, "Error_Import_Users_From_Source");
            }
        }

        /// <summary>
        /// Tells whether import from the source is offered: only the single case label returns
        /// false, and every other MigrationPlatformExport value, including values not listed,
        /// returns true.
        /// </summary>
        public static bool IsImportAvailable(MigrationPlatformExport sourcePlatform)
        {
            switch (sourcePlatform)
            {
                // G_Suite, GitHub and CiscoWebex, also listed here, are no MigrationPlatformExport of the engine
                case MigrationPlatformExport.Slack:
                    return false;
            }

            return true;
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Check_State_Import_Users_Action")]
        public NotificationActionResult<bool> CheckIsImportUsersFromSourceInProgress()
        {
            try
            {
                var isImporting = false;

                var state = this._serviceCaller.SendMessage(()=>this._toolsService.CheckImportMigrationState(this.Dependencies.UserInfoProvider.ConfigurationId.ToString()));
                // A failed state query leaves isImporting false, so an unreadable state is
                // reported as not importing.
                if (state.Status.Success)
                {
                    // Only RunningState counts as importing; any other state value gives false.
                    isImporting = state.Value == ImportMigrationItemsState.RunningState;
                }

                return this.CreateSuccessResponse(isImporting);
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, Constants.NotificationImportServiceCommunicationError);
                this.Dependencies.AuditManager.AuditError("Audit_Check_State_Import_Users_Action", ex);
                return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Check_State_Import_Users_Action", ex);
                return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Setting_Current_Working_Config_Action")]
        public NotificationActionResult SetCurrentWorkingConfig(Guid configurationId)
        {
            try
            {
                var configurationEntry =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {configurationId} for customer {this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId} was not found.");
                }

                return this.CreateSuccessResponse();
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, Constants.NotificationImportServiceCommunicationError);
                this.Dependencies.AuditManager.AuditError("Audit_Setting_Current_Working_Config_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Setting_Current_Working_Config_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, "Error_Save_Current_Working_Config");
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Users_Action")]
        public NotificationActionResult<MigrationUsersModel> GetUsers(UserSearchModel searchModel)
        {
            try
            {
                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                ConfigurationEntry configurationEntry =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(userInfo.ConfigurationInfo
                        .ConfigurationId);
                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {userInfo.ConfigurationInfo.ConfigurationId} was not found.");
                }

                // For a typed batch the export type filter is replaced by the batch's own type,
                // whatever the client sent; a null or Dummy batch type keeps the client's filter.
                if (configurationEntry.MigrationItemsBatchType.HasValue &&
                    configurationEntry.MigrationItemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    searchModel.ExportUserTypes = new List<UserType>
                    {
                        (UserType)configurationEntry.MigrationItemsBatchType.Value
                    };
                }

                // While an import runs, GetMigrationTableUsers returns an empty list, so the page
                // is empty and ImportItemsInProgress is true.
                var isImporting = this.CheckIsImportUsersFromSourceInProgress().Value;
                var users = this.GetMigrationTableUsers(this.Dependencies.UserInfoProvider.ConfigurationId, isImporting);

                // Only the exact lower-case value asc sorts ascending; any other direction,
                // including an empty one, sorts descending.
                const string SortDirectionAsk = "asc";
                if (!string.IsNullOrEmpty(searchModel.SortingColumn))
                {
                    // The dictionary already ignores case, so the lowering only matters for the
                    // fallback; an unknown column sorts by ImportName.
                    string filterName = searchModel.SortingColumn.ToLower();
                    var filteringFunction = !this._filterNameToSortingValue.ContainsKey(filterName) ?
                        new Func<UserModel, object>(e => e.ImportName) :
                        this._filterNameToSortingValue[filterName];
                    users = searchModel.SortingDirection == SortDirectionAsk ?
                        users.OrderBy(filteringFunction).ToList() :
                        users.OrderByDescending(filteringFunction).ToList();
                }

                // Filtering and paging work on displayUsers, while users keeps the full sorted
                // list that DistributionListItems reads below.
                List<UserModel> displayUsers = new List<UserModel>();
                users.CopyItemsTo(displayUsers);

                // migrateCount and totalRecords are taken before filtering, so they count the
                // whole batch; totalDisplayRecords is taken after filtering but before paging.
                int migrateCount = 0;

                if (users.Count > 0)
                {
                    migrateCount = displayUsers.FindAll(e => e.Migrate).Count();
                }

                int totalRecords = displayUsers.Count;
                displayUsers = this.ApplyFilters(displayUsers, searchModel);
                int totalDisplayRecords = displayUsers.Count;

                // A start that is not a multiple of the page length, or that lies past the
                // filtered rows, is reset to the first page. For example, start 15 with length 10
                // becomes 0, and start 30 with 25 rows becomes 0.
                if (searchModel.PageStart % searchModel.PageLength != 0 || searchModel.PageStart > displayUsers.Count)
                {
                    searchModel.PageStart = 0;
                }

                if (displayUsers.Count > 0)
                {
                    // The last page is cut short: with 25 rows, start 20 and length 10, 20 + 10 >=
                    // 25, so GetRange(20, 5) returns the last five rows; start 20 with exactly 20
                    // rows gives an empty page.
                    if (searchModel.PageStart + searchModel.PageLength >= displayUsers.Count)
                    {
                        displayUsers = displayUsers.ToList().GetRange(
                            searchModel.PageStart,
                            displayUsers.Count() - searchModel.PageStart);
                    }
                    else
                    {
                        displayUsers = displayUsers.ToList().GetRange(searchModel.PageStart, searchModel.PageLength);
                    }
                }

                var result = new MigrationUsersModel
                {
                    ImportItemsInProgress = isImporting,
                    Echo = searchModel.Echo,
                    Users = displayUsers,
                    DistributionListItems =
                        users.FindAll(e => e.ExportType == UserType.DistributionList).Select(e => e.Id).ToList(),
                    TotalRecords = totalRecords,
                    TotalDisplayRecords = totalDisplayRecords,
                    TotalMigrateItems = migrateCount,
                };

                return this.CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Users_Action", ex);
                // On failure this action answers with the service communication message key, not
                // the generic server message.
                return this.CreateErrorResponse<MigrationUsersModel>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Filter_Configuration_Action")]
        public IHttpActionResult GetFilterConfiguration()
        {
            UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
            ConfigurationEntry configurationEntry =
                this._dataAccessDependencies.ConfigurationRepository
                    .GetById(userInfo.ConfigurationInfo.ConfigurationId);
            if (configurationEntry == null)
            {
                return this.Ok();
            }

            // Throws when a connection is gone; this action has no catch, so the exception leaves
            // the method.
            this.ValidateConfigurationHasSourceAndDestination(configurationEntry);
            PlatformConnectionEntry destinationConnection = this._connectionRepository.GetById(
                configurationEntry
                    .DestinationConnectionId
                    .Value);
            int sourceConnection = this._connectionRepository
                .GetById(configurationEntry.SourceConnectionId.Value).Platform;
            var destinationPlatform = (MigrationPlatformImport)destinationConnection.Platform;

            // Allowed export and import types depend on the pair of source and destination
            // platforms.
            var possibleExportTypes =
                MigrationItemPropertiesConfiguration
                    .GetAllowedExportTypes((MigrationPlatformExport)sourceConnection, destinationPlatform).ToList();
            var possibleImportTypes =
                MigrationItemPropertiesConfiguration
                    .GetAllowedImportTypes((MigrationPlatformExport)sourceConnection, destinationPlatform).ToList();

            // Only a batch of type Dummy gets type filters, because its items can have mixed
            // types; a typed batch or one with no batch type gets only the migrate and priority
            // filters.
            if (configurationEntry.MigrationItemsBatchType == MigrationItemsBatchType.Dummy)
            {
                var configuration = new[]
                {
                    new
                    {
                        // typeName values are the filter names the client sends back; nameKey
                        // holds already localized text here.
                        typeName = "exportType",
                        nameKey = this.Dependencies.LocalizationProvider.Get("Type"),
                        options = this.GetMigrationItemTypeValuesForBootstrapFilter(possibleExportTypes)
                    },
                    new
                    {
                        typeName = "importType",
                        nameKey = this.Dependencies.LocalizationProvider.Get("English_Import"),
                        options = this.GetMigrationItemTypeValuesForBootstrapFilter(possibleImportTypes)
                    },
                    new
                    {
                        typeName = "migrate",
                        nameKey = this.Dependencies.LocalizationProvider.Get("Navigation_Migrate"),
                        options = GetYesNoOptions()
                    },
                    new
                    {
                        typeName = "priority",
                        nameKey = this.Dependencies.LocalizationProvider.Get("Phrase_Priority"),
                        options = GetYesNoOptions()
                    }
                };
                return this.Ok(configuration);
            }
            else
            {
                var configuration = new[]
                {
                    new
                    {
                        typeName = "migrate",
                        nameKey = this.Dependencies.LocalizationProvider.Get("Navigation_Migrate"),
                        options = GetYesNoOptions()
                    },
                    new
                    {
                        typeName = "priority",
                        nameKey = this.Dependencies.LocalizationProvider.Get("Phrase_Priority"),
                        options = GetYesNoOptions()
                    }
                };

                return this.Ok(configuration);
            }

        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Batches_Tags_Filter_Configuration_Action")]
        public IHttpActionResult GetBatchesTagsFilterConfiguration([FromUri] int sourceConnectionId)
        {
            var userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
            var configurationEntries = this._dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(userInfo.ConfigurationInfo.ProjectId);
            if (!configurationEntries.Any())
            {
                return this.Ok();
            }

            // Tags are split and de-duplicated by GetBatchesAvailableTags; the filter is only
            // built when at least one tag remains.
            var tagsResult = this.GetBatchesAvailableTags(sourceConnectionId);
            dynamic tagsConfiguration = null;
            if (tagsResult != null && tagsResult.Tags != null && CollectionHelpers.HasElements(tagsResult.Tags))
            {
                tagsConfiguration = this.GetBatchesTagsValuesForBootstrapFilter(tagsResult);
            }
            
            dynamic result = null;

            if (tagsConfiguration != null)
            {
                result = new[]
                {
                    new
                    {
                        typeName = "tags",
                        nameKey = "tags",
                        options = tagsConfiguration
                    }
                };
            }

            if (result == null)
            {
                return this.Ok();
            }

            return this.Ok(result);
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Batches_Filter_Configuration_Action")]
        public IHttpActionResult GetBatchesFilterConfiguration([FromUri] int sourceConnectionId)
        {
            var userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
            // A project without configurations answers Ok with no body, so no filters are shown.
            var configurationEntries = this._dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(userInfo.ConfigurationInfo.ProjectId);
            if (!configurationEntries.Any())
            {
                return this.Ok();
            }

            var configuration = new List<object>
            {
                new
                {
                    typeName = "status",
                    nameKey = "status",
                    options = this.GetBatchesStatusValuesForBootstrapFilter()
                },
                new
                {
                    typeName = "phase",
                    nameKey = "phase",
                    options = this.GetBatchesPhaseValuesForBootstrapFilter()
                }
            };

            // A null connection id compares as not greater than 0, so only batches with both
            // connections set turn on the type filter.
            if (configurationEntries.FirstOrDefault(
                    e => e.SourceConnectionId > 0 &&
                    e.DestinationConnectionId > 0) != null)
            {
                configuration.Add(new
                {
                    typeName = "type",
                    nameKey = Localizer.CommonGet("Type"),
                    options = this.GetBatchesEntityTypesValuesForBootstrapFilter()
                });
            }

            // Same tag source as the tags-only action above, scoped to the given source
            // connection.
            var tagsConfiguration = this.GetBatchesAvailableTags(sourceConnectionId);
            if (tagsConfiguration != null && tagsConfiguration.Tags != null && CollectionHelpers.HasElements(tagsConfiguration.Tags))
            {
                configuration.Add(new
                {
                    typeName = "tags",
                    nameKey = "tags",
                    options = this.GetBatchesTagsValuesForBootstrapFilter(tagsConfiguration)
                });
            }

            return this.Ok(configuration);
        }
        
        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Getting_Column_Configuration_Action")]
        public NotificationActionResult<UserGridConfigModel> GetColumnsConfiguration()
        {
            try
            {
                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                ConfigurationEntry configuration =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(userInfo.ConfigurationInfo.ConfigurationId);
                // Configuration options come from the configuration provider, while the platforms
                // come from the stored entry's connections.
                Configuration configurationData =
                    this._configControllerDependencies.CommonDependencies.ConfigurationProvider.Configuration;
                if (configuration == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {userInfo.ConfigurationInfo.ConfigurationId} was not found.");
                }

                this.ValidateConfigurationHasSourceAndDestination(configuration);

                PlatformConnectionEntry destinationConnection =
                    this._connectionRepository.GetById(configuration.DestinationConnectionId.Value);
                MigrationPlatformExport sourcePlatformType =
                    (MigrationPlatformExport)this._connectionRepository.GetById(configuration.SourceConnectionId.Value)
                        .Platform;
                var destinationPlatformType = (MigrationPlatformImport)destinationConnection.Platform;
                // The online migration API option only matters for the one destination checked
                // here; for every other destination isSharePointOnline is false.
                var isSharePointOnline = destinationPlatformType == MigrationPlatformImport.SharePoint &&
                                         configurationData.SharePointOnlineMigrationApi;

                var visibleColumns = MigrationItemPropertiesConfiguration.GetVisibleColumns(
                    sourcePlatformType,
                    destinationPlatformType,
                    configurationData.ExchangeWsIncludeRecoverableMailItems,
                    isSharePointOnline);
                var fullColumnsConfiguration = MigrationItemPropertiesConfiguration.GetFullColumnsConfiguration(
                    sourcePlatformType,
                    destinationPlatformType,
                    configurationData.ExchangeWsIncludeRecoverableMailItems,
                    isSharePointOnline);

                var emailNotificationModel = this._emailNotificationManager
                    .Get(this.Dependencies.UserInfoProvider.ProjectId).FirstOrDefault(e => e.Type.ToString() == nameof(PoweredBy.Common.Models.EmailNotificationType.ConfirmImport)); // the stored types (DataAccess.Models.EmailNotificationType) have no ConfirmImport yet

                // When the matching project e-mail notification is enabled, a CanMigrateImport
                // column is added as true to every category and to the visible set.
                if (emailNotificationModel != null && emailNotificationModel.Enable)
                {
                    foreach (var category in fullColumnsConfiguration)
                    {
                        category.Value.Add(MigrationItemColumnName.CanMigrateImport, true);
                    }

                    visibleColumns.Add(MigrationItemColumnName.CanMigrateImport, true);
                }

                var model = new UserGridConfigModel
                {
                    VisibleColumns = visibleColumns.ToDictionary(
                        e => e.Key.ToString().ToCamelCase(),
                        e => e.Value),
                    ColumnsConfiguration = fullColumnsConfiguration.ToDictionary(
                        e => e.Key,
                        e =>
                            e.Value.ToDictionary(
                                e2 => e2.Key.ToString().ToCamelCase(),
                                e2 => e2.Value)),
                    AllowedActions = this.BuildAllowedActionsModel(
                        PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(sourcePlatformType),
                        PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destinationPlatformType)),
                    ItemsBatchType = configuration.MigrationItemsBatchType ?? MigrationItemsBatchType.Dummy,
                    SourcePlatform = sourcePlatformType,
                    DestinationPlatform = destinationPlatformType,
                };

                return this.CreateSuccessResponse(model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Getting_Column_Configuration_Action", ex);
                return this.CreateErrorResponse<UserGridConfigModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Update_Batch_Items_User_Column_Preferences_Action")]
        public NotificationActionResult UpdateBatchItemsUserColumnPreferences(ConnectionBatchUserColumnPreferencesModel model)
        {
            try
            {
                UserInfo userInfo =
                    this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                
                // A missing user or model is turned into an exception so the generic catch reports
                // Error_Update_Users_Column_Preferences_Action.
                if (userInfo == null || model == null)
                {
                    throw new InvalidOperationException("Not all required data could be found.");
                }

                this._dataAccessDependencies.ConfigurationRepository.UpdateBatchColumnPreferences(
                    userInfo.ConfigurationInfo.ConfigurationId,
                    model.GetIntegerValueOfBitArray);

                return this.CreateSuccessResponse();
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, Constants.NotificationImportServiceCommunicationError);
                this.Dependencies.AuditManager.AuditError("Audit_Update_Batch_Items_User_Column_Preferences_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Update_Batch_Items_User_Column_Preferences_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, "Error_Update_Users_Column_Preferences_Action");
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_User_Batch_Columns_Preferences_For_Configuration_Action")]
        public NotificationActionResult<ConnectionBatchUserColumnPreferencesModel> GetUserBatchColumnsPreferencesForConfiguration()
        {
            try
            {
                UserInfo userInfo =
                    this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;

                var model = new ConnectionBatchUserColumnPreferencesModel(
                    this._dataAccessDependencies.ConfigurationRepository.GetBatchColumnPreferences(
                        userInfo.ConfigurationInfo.ConfigurationId));

                return this.CreateSuccessResponse(model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError(
                    "Audit_Get_User_Batch_Columns_Preferences_For_Configuration_Action",
                    ex);
                return this.CreateErrorResponse<ConnectionBatchUserColumnPreferencesModel>(
                    ServerErrorTitleKey,
                    ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Adding_New_Migration_Item_Action")]
        public NotificationActionResult<NewMigrationItemModel> AddingNewMigrationItem(MigrationItemsBatchType exportMigrationItemsBatchType, MigrationItemsBatchType importMigrationItemsBatchType)
        {
            var result = new NotificationActionResult<NewMigrationItemModel>();
            try
            {
                // Dummy stands for no fixed type and falls back to User; any other batch type is
                // cast to UserType by its numeric value.
                var exportBatchType = UserType.User;
                var importBatchType = UserType.User;

                if (exportMigrationItemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    exportBatchType = (UserType)exportMigrationItemsBatchType;
                }

                if (importMigrationItemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    importBatchType = (UserType)importMigrationItemsBatchType;
                }

                var userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                var configurationEntry =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(userInfo.ConfigurationInfo.ConfigurationId);
                var configurationData = this._configControllerDependencies.CommonDependencies.ConfigurationProvider.Configuration;

                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration not found");
                }

                // Must pass before the nullable connection ids are read with .Value.
                this.ValidateConfigurationHasSourceAndDestination(configurationEntry);
                var destinationConnection = this._connectionRepository.GetById(configurationEntry.DestinationConnectionId.Value);
                var sourcePlatform = (MigrationPlatformExport)this._connectionRepository.GetById(configurationEntry.SourceConnectionId.Value).Platform;
                var destinationPlatform = (MigrationPlatformImport)destinationConnection.Platform;
                var isSharePointOnline = destinationPlatform == MigrationPlatformImport.SharePoint && configurationData.SharePointOnlineMigrationApi;

                // The fields setup honours the stored recoverable-items option here, while
                // CreateUserModel below forces it to None for the template item.
                var defaultColumnConfiguration = MigrationItemPropertiesConfiguration.GetPossibleFieldsConfiguration(sourcePlatform, destinationPlatform, configurationData.ExchangeWsIncludeRecoverableMailItems, isSharePointOnline);

                var exportTypes = MigrationItemPropertiesConfiguration
                    .GetAllowedExportTypes(sourcePlatform, destinationPlatform).Select(e => new MigrationItemTypeModel(this.Dependencies.LocalizationProvider, e)).ToList();
                var importTypes = MigrationItemPropertiesConfiguration
                    .GetAllowedImportTypes(sourcePlatform, destinationPlatform).Select(e => new MigrationItemTypeModel(this.Dependencies.LocalizationProvider, e)).ToList();
                var user = this.CreateUserModel(sourcePlatform, destinationPlatform, exportBatchType, importBatchType);
                // The selected types echo the template item's types, which CreateUserModel may
                // have remapped from the requested import type.
                result.Value = new NewMigrationItemModel
                {
                    ExportTypes = exportTypes,
                    ImportTypes = importTypes,
                    User = user,
                    SelectedImportType = new MigrationItemTypeModel(this.Dependencies.LocalizationProvider, user.ImportType),
                    SelectedExportType = new MigrationItemTypeModel(this.Dependencies.LocalizationProvider, user.ExportType),
                    PossibleFieldsConfiguration = defaultColumnConfiguration,
                };
                result.Status = new Status
                {
                    Success = true
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Adding_New_Migration_Item_Action", ex);
                result = this.CreateErrorResponse<NewMigrationItemModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Copy_To_New_Batch_Required_Create_Data_Action")]
        public NotificationActionResult<CreateCopyToNewBatchDataModel> GetCopyToNewBatchRequiredCreateData()
        {
            var result = new NotificationActionResult<CreateCopyToNewBatchDataModel>();
            ConfigurationEntry configurationEntry;
            try
            {
                var userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                configurationEntry =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(userInfo.ConfigurationInfo.ConfigurationId);

                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {userInfo.ConfigurationInfo.ConfigurationId} was not found.");
                }

                this.ValidateConfigurationHasSourceAndDestination(configurationEntry);
                var destinationConnection =
                    this._connectionRepository.GetById(configurationEntry.DestinationConnectionId.Value);
                var sourceConnection = this._connectionRepository
                    .GetById(configurationEntry.SourceConnectionId.Value);
                var sourcePlatformType = (MigrationPlatformExport)sourceConnection.Platform;
                var destinationPlatformType = (MigrationPlatformImport)destinationConnection.Platform;
                
                // Enum.GetName returns null for a value with no enum member, which would leave
                // just From or To with a trailing space.
                var data = new CreateCopyToNewBatchDataModel(configurationEntry.Tags)
                {
                    DestinationName = $"To {Enum.GetName(typeof(MigrationPlatformImport), destinationPlatformType)}",
                    SourceName = $"From {Enum.GetName(typeof(MigrationPlatformExport), sourcePlatformType)}"
                };

                result.Value = data;
                result.Status = new Status
                {
                    Success = true
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Copy_To_New_Batch_Required_Create_Data_Action", ex);
                result = this.CreateErrorResponse<CreateCopyToNewBatchDataModel>(
                    ServerErrorTitleKey,
                    ServerErrorMessageKey);
            }

            return result;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Copy_To_New_Batch_Configuration_Action")]
        public NotificationActionResult<Guid> CopyToNewBatchConfiguration([FromBody] BatchCreateModel model)
        {
            NotificationActionResult<Guid> result;
            try
            {
                IConfigurationRepository configurationRepository =
                    this._dataAccessDependencies.ConfigurationRepository;
                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                ConfigurationEntry configurationEntry = configurationRepository.GetById(userInfo.ConfigurationInfo.ConfigurationId);
                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {userInfo.ConfigurationInfo.ConfigurationId} was not found.");
                }

                // An empty result means no free name was found after 100 tries, which is reported
                // as a duplicate name warning instead of a copy.
                string configurationName = this.GetUniqueConfigurationName(configurationEntry.ProjectId, model.ConfigurationName);
                if (string.IsNullOrEmpty(configurationName))
                {
                    INotification warning = this.PublishUserWarningNotification(
                        NotificationMessage.Create("Error_Migration_WithThisName_CouldNotBeRunSuccessfullyInLast_60_Minutes"),
                        NotificationMessage.Create(
                            "Error_Duplicate_Connection_Name",
                            model.ConfigurationName));
                    result = this.CreateErrorResponse<Guid>(warning);
                    return result;
                }

                // The repository creates the new configuration and copies the chosen item ids into
                // it under the chosen batch type and tags.
                Guid configurationId = configurationRepository.CopyMigrationItemsToNewBatchConfiguration(
                    this.Dependencies.UserInfoProvider.ConfigurationId,
                    model.Ids,
                    configurationName,
                    (int)model.BatchConfigurationType,
                    this.Dependencies.UserInfoProvider.CurrentUser.UserId,
                    model.Tags);

                // The copied configuration string is decrypted with the source configuration id
                // and encrypted again with the new id, so each stored string pairs with its own
                // configuration id.
                var copiedConfiguration = ConfigurationUtils.EncryptConfigurationString(ConfigurationUtils.DecryptConfigurationString(configurationRepository.GetById(configurationId).Configuration, this.Dependencies.UserInfoProvider.ConfigurationId.ToString()), configurationId.ToString());
                configurationRepository.UpdateConfigurationData(configurationId, copiedConfiguration, this.Dependencies.UserInfoProvider.CurrentUser.UserId);
                // Each configuration file of the source batch is inserted again under the new
                // configuration id.
                foreach (var configurationFile in this._dependencies.ConfigurationFileRepository.GetConfigurationFiles(configurationEntry.Id))
                {
                    this._dependencies.ConfigurationFileRepository.Insert(new ConfigurationFile{ConfigurationId = configurationId, Data = configurationFile.Data, Name = configurationFile.Name}, this._dependencies.UserInfoProvider.CurrentUser.UserId);
                }

                // The copy gets its own database, requested the same way as for a new batch.
                this._serviceCaller.SendMessage(() => _primaryMigrationServiceClient.CreateDatabase(configurationId.ToString(), this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId.ToString(), false));

                INotification info = this.PublishUserInfoNotification(
                    NotificationMessage.Create("DuplicateConnectionSuccessCreate"),
                    NotificationMessage.Create("AvailableForImportName", configurationName));

                // Clears the cache of the source batch, whose items were just used for the copy.
                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);
                result = this.CreateSuccessResponse<Guid>(configurationId, info);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Copy_To_New_Batch_Configuration_Action", ex);
                result = this.CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Change_Priority_Flag_Action")]
        public NotificationActionResult ItemPriorityChange(UserPriorityChangeModel model)
        {
            try
            {
                this._userManager.SetPriority(this.Dependencies.UserInfoProvider.ConfigurationId, model.Id, model.IsPriority);
                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);
                return this.CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Change_Priority_Flag_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Change_User_Migration_Type_Action")]
        public NotificationActionResult MigrationTypeChange([FromBody] ImportTypeChangeModel model)
        {
            try
            {
                this.UpdateUsersMigrationType(model);
                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);

                var importStartedMessage = this.PublishCustomerInfoNotification(
                    NotificationMessage.Create(
                        "Notification_ImportUsersFromSource_Start"),
                    NotificationMessage.Create(
                        "Notification_ImportUsersFromSource_Start_Detail",
                        this.Dependencies.ConfigurationProvider.CurrentConfigurationName));

                return this.CreateSuccessResponse(importStartedMessage);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Change_User_Migration_Type_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Migrate_Property_Change_Action")]
        public NotificationActionResult<int> MigratePropertyChange([FromBody] MigrationChangeModel parameters)
        {
            try
            {
                this._userManager.MigratePropertyChange(parameters.Ids, parameters.Migrate);

                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);

                return this.CreateSuccessResponse(
                    this._userManager.GetSummaryInfo(this.Dependencies.UserInfoProvider.ConfigurationId).MigrateCount);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Migrate_Property_Change_Action", ex);
                return this.CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Migration_Item_Property_Change_Action")]
        public NotificationActionResult<int> MigrateItemPropertyChange(
            [FromBody] MigrationItemChangeModel parameters)
        {
            try
            {
                this._userManager.MigrateItemPropertyChange(this.Dependencies.UserInfoProvider.ConfigurationId, parameters.Ids, parameters.Migrate, parameters.Type);
                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);

                return this.CreateSuccessResponse(
                    this._userManager.GetSummaryInfo(this.Dependencies.UserInfoProvider.ConfigurationId).MigrateCount);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Migration_Item_Property_Change_Action", ex);
                return this.CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Getting_All_Migration_Items_Ids_From_Filters_Action")]
        public NotificationActionResult<List<int>> GetAllUserIdsFromFilters([FromBody] UserFilterModel userFilters)
        {
            var result = new NotificationActionResult<List<int>>();
            try
            {
                // Reads the same cached list as the grid, so it is empty while an import runs.
                var isImporting = this.CheckIsImportUsersFromSourceInProgress().Value;
                var users = this.GetMigrationTableUsers(this.Dependencies.UserInfoProvider.ConfigurationId, isImporting);

                result.Value = this.ApplyFiltersToUserObjects(users, userFilters).Select(e => e.Id).ToList();
                result.Status = new Status
                {
                    Success = true
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Getting_All_Migration_Items_Ids_From_Filters_Action", ex);
                this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_All_User_Ids_Action")]
        public NotificationActionResult<List<int>> GetAllUserIds()
        {
            var result = new NotificationActionResult<List<int>>();
            try
            {
                result.Value =
                    this._userManager.GetConfigurationMigrationItems().Select(e => e.Id).ToList();
                result.Status = new Status
                {
                    Success = true
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_All_User_Ids_Action", ex);
                this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Delete_Spaces_Action")]
        public NotificationActionResult DeleteSpaces([FromBody] List<int> ids)
        {
            NotificationActionResult returnValue;
            try
            {
                // ApplicationName is the configuration id string, the same value
                // CreateConnectionProjectConfiguration stores as ApplicationName.
                var request = new DeleteGoogleSpaceRequest
                {
                    ApplicationName = this.Dependencies.UserInfoProvider.ConfigurationId.ToString(),
                    ProjectId = this.Dependencies.ConfigurationProvider.CurrentProjectId,
                    CustomerId = this.Dependencies.UserContext.CustomerId,
                    UserId = this.Dependencies.UserContext.UserId,
                    IpAddress = this.Dependencies.UserContext.IpAddress,
                    UserAgent = this.Dependencies.UserContext.UserAgent,
                    Ids = this._userManager
                        .GetConfigurationMigrationItems(
                            this.Dependencies.ConfigurationProvider.CurrentConfigurationId).Where(e => ids.Contains(e.Id)).Select(e => e.ImportName)
                        .ToList()
                };

                ActionResult<DeleteGoogleSpaceResult> deleteResult =
                    this._serviceCaller.SendMessage(() => this._toolsService.DeleteGoogleSpaces(request));

                var result = deleteResult.Value;
                
                if (deleteResult.Success)
                {
                    // The success detail lists deleted item ids joined with a comma and space.
                    INotification managementInformNotification = this.PublishCustomerInfoNotification(
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Spaces_Start"),
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Spaces_Start_Detail",
                            this.Dependencies.ConfigurationProvider.CurrentConfigurationName,
                            string.Join(", ", result.DeletedSpaces.Select(e => e.ItemId))));
                    returnValue = this.CreateSuccessResponse(managementInformNotification);
                }
                else
                {
                    // The failure detail lists each failed item as id:message.
                    INotification errorNotification = this.PublishUserErrorNotification(
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Spaces_failed"),
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Spaces_failed_Detail",
                            this.Dependencies.ConfigurationProvider.CurrentConfigurationName,
                            string.Join(", ", deleteResult.Value.FailedItems.Select(e => e.ItemId + ":" + e.ExceptionMessage))));
                    returnValue = this.CreateErrorResponse(errorNotification);
                }
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, Constants.NotificationImportServiceCommunicationError);
                this.Dependencies.AuditManager.AuditError("Audit_Delete_Spaces_Action", ex);
                returnValue = this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Delete_Spaces_Action", ex);
                returnValue = this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return returnValue;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Clear_Migration_History_Action")]
        public NotificationActionResult ClearMigrationHistory([FromBody] List<int> ids)
        {
            NotificationActionResult returnValue;
            try
            {
                var request = new ClearHistoryRequest
                {
                    ApplicationName = this.Dependencies.UserInfoProvider.ConfigurationId.ToString(),
                    ProjectId = this.Dependencies.ConfigurationProvider.CurrentProjectId,
                    CustomerId = this.Dependencies.UserContext.CustomerId,
                    UserId = this.Dependencies.UserContext.UserId,
                    IpAddress = this.Dependencies.UserContext.IpAddress,
                    UserAgent = this.Dependencies.UserContext.UserAgent,
                    Ids = this._userManager
                        .GetConfigurationMigrationItems(
                            this.Dependencies.ConfigurationProvider.CurrentConfigurationId).Where(e => ids.Contains(e.Id)).Select(e => e.ImportName)
                        .ToList()
                };

                ActionResult<DeleteMigrationHistoryResult> deleteResult =
                    this._serviceCaller.SendMessage(() => this._toolsService.ClearHistory(request));

                if (deleteResult.Success)
                {
                    INotification managementInformNotification = this.PublishCustomerInfoNotification(
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Migration_Data_success"),
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Revoke_Migration_Data_Start_Detail",
                            this.Dependencies.ConfigurationProvider.CurrentConfigurationName));
                    returnValue = this.CreateSuccessResponse(managementInformNotification);
                }
                else
                {
                    // Handles a null result by doing nothing, so a failure with no result still
                    // produces the notification below.
                    this.AuditDeleteMigrationHistoryFailedItems(deleteResult.Value);

                    INotification errorNotification = this.PublishUserErrorNotification(
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Migration_Data_failed"),
                        NotificationMessage.Create(
                            "Notification_ProvisionManagement_Delete_Migration_Data_failed_Detail",
                            this.Dependencies.ConfigurationProvider.CurrentConfigurationName,
                            deleteResult.Value?.FailedItems.Count(),
                            deleteResult.Value?.FailedItems.Count() == 1 ? String.Empty : "Notification_ProvisionManagement_Detailed_Information"));
                    returnValue = this.CreateErrorResponse(errorNotification);
                }
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, Constants.NotificationImportServiceCommunicationError);
                this.Dependencies.AuditManager.AuditError("Audit_Clear_Migration_History_Action", ex);
                returnValue = this.CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Clear_Migration_History_Action", ex);
                returnValue = this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return returnValue;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Delete_Users_Action")]
        public NotificationActionResult DeleteUsers([FromBody] List<int> ids)
        {
            try
            {
                INotification resetInformNotification = this.PublishCustomerInfoNotification(
                    NotificationMessage.Create(
                        "Notification_ProvisionManagement_Reset_Start"),
                    NotificationMessage.Create(
                        "Notification_ProvisionManagement_Reset_Start_Detail",
                        this.Dependencies.ConfigurationProvider.CurrentConfigurationName));

                this._userManager.Delete(this.Dependencies.UserInfoProvider.ConfigurationId, ids);
                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);

                return this.CreateSuccessResponse(resetInformNotification);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Delete_Users_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Preview_Filtered_Users_From_File")]
        public NotificationActionResult<BulkImportPreviewModel> PreviewFilteredUsersFromFile([FromBody] PreviewFilteredUsersFromFileModel parameters)
        {
            // Zero or a negative count means the default page of 20 rows.
            if (parameters.Count <= 0)
            {
                parameters.Count = 20;
            }

            try
            {
                ConfigurationEntry configurationEntry =
                this._dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);

                if (configurationEntry == null)
                {
                    throw new InvalidOperationException($"Configuration {parameters.ConfigurationId} was not found.");
                }

                // The file name from the client is combined with the temp folder through
                // CombineSafePath, not by plain path joining.
                string file = PathUtility.CombineSafePath(this.Dependencies.LocationManager.GetTempFolder(false), parameters.FileName);

                List<MigrationItem> users = this._userManager.GetFromFile(file);

                // A batch with no stored type is treated as Dummy, which keeps every row; the cast
                // to UserType is only used when the type is not Dummy.
                MigrationItemsBatchType itemsBatchType = configurationEntry.MigrationItemsBatchType ?? MigrationItemsBatchType.Dummy;
                UserType batchType = (UserType)itemsBatchType;

                // Rows are cut to the batch type before counting, so TotalItems counts only
                // matching rows. For example, 50 rows with 30 of the batch type and Count 0 give
                // 20 items and TotalItems 30.
                if (itemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    users = users.Where(e => e.ExportType == batchType).ToList();
                }
                
                List<UserPreviewModel> items = null;

                if (itemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    items = this._dependencies.Mapper.Map<List<UserPreviewModel>>(users)
                        .Where(e => e.ExportType == batchType).Take(parameters.Count).ToList();
                }
                else
                {
                    items = this._dependencies.Mapper.Map<List<UserPreviewModel>>(users).Take(parameters.Count)
                        .ToList();
                }
                
                var model = new BulkImportPreviewModel { Filename = parameters.FileName, Items = items, TotalItems = users.Count };

                return this.CreateSuccessResponse(model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Preview_Filtered_Users_From_File", ex);
                // On failure this action answers with the service communication message key.
                return this.CreateErrorResponse<BulkImportPreviewModel>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Import_Users_File_Action")]
        public NotificationActionResult ImportUsersFromFile([FromBody] PreviewFilteredUsersFromFileModel parameters)
        {
            try
            {
                ConfigurationEntry configurationEntry =
                    this._dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);

                if (configurationEntry == null)
                {
                    throw new InvalidOperationException($"Configuration {parameters.ConfigurationId} was not found.");
                }

                string file = PathUtility.CombineSafePath(this.Dependencies.LocationManager.GetTempFolder(false), parameters.FileName);

                // A typed batch passes its type so only matching rows are imported; a null or
                // Dummy type imports every row.
                if (configurationEntry.MigrationItemsBatchType.HasValue &&
                    configurationEntry.MigrationItemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    var exportBatchType = (UserType)configurationEntry.MigrationItemsBatchType.Value;
                    this._userManager.ImportFromFile(parameters.ConfigurationId, file, exportBatchType);
                }
                else
                {
                    this._userManager.ImportFromFile(parameters.ConfigurationId, file);
                }

                // The cache key comes from the user's current configuration, not
                // parameters.ConfigurationId.
                this.CleanSelectedFiltersCache(this.Dependencies.UserInfoProvider.ConfigurationId);
                // The temp file is removed only on success; an exception above leaves it in the
                // temp folder.
                this.Dependencies.LocationManager.DeleteFile(file);

                INotification importStartedMessage = this.PublishCustomerInfoNotification(
                    NotificationMessage.Create(
                        "Notification_ImportUsersFromFile_Start"),
                    NotificationMessage.Create(
                        "Notification_ImportUsersFromFile_Start_Detail",
                        this.Dependencies.ConfigurationProvider.CurrentConfigurationName));

                return this.CreateSuccessResponse(importStartedMessage);
            }
            catch (InvalidDataException ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Import_Users_File_Action", ex);
                string errorResponse = this.Dependencies.LocalizationProvider.Get("Import_Users_Error_Invalid");
                return this.CreateErrorResponse(errorResponse, errorResponse);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Import_Users_File_Action", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Get_Existing_Tags")]
        public NotificationActionResult<AvailableTagsModel> GetExistingTags()
        {
            try
            {
                AvailableTagsModel result = this.GetBatchesAvailableTags(0);
                return this.CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Existing_Tags", ex);
                return this.CreateErrorResponse<AvailableTagsModel>(
                    ServerErrorTitleKey,
                    ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Update_Batch_Tags")]
        public NotificationActionResult UpdateBatchTags([FromBody] UpdateAvailableTagsModel model)
        {
            try
            {
                this._dataAccessDependencies.ConfigurationRepository.UpdateConfigurationTags(
                    model.ConfigurationId,
                    string.Join(";", model.Tags));

                return this.CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Update_Batch_Tags", ex);
                return this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        public NotificationActionResult<OriginalBatchConfigCopyModel> GetOriginalBatchConfigCopyModel([FromUri] Guid configurationId)
        {
            NotificationActionResult<OriginalBatchConfigCopyModel> result;
            try
            {
                var configurationEntry = this._dataAccessDependencies.ConfigurationRepository.GetById(configurationId);

                // Must pass before the nullable connection ids are read with .Value; a missing
                // entry fails here and ends in the catch.
                this.ValidateConfigurationHasSourceAndDestination(configurationEntry);
                var destinationConnection =
                    this._connectionRepository.GetById(configurationEntry.DestinationConnectionId.Value);
                var sourceConnection = this._connectionRepository
                    .GetById(configurationEntry.SourceConnectionId.Value);

                var model = new OriginalBatchConfigCopyModel
                {
                    Source = (MigrationPlatformExport)sourceConnection.Platform,
                    Destination = (MigrationPlatformImport)destinationConnection.Platform,
                };
                model.SourcePlatformIcon = this.GetImage(model.Source);
                model.DestinationPlatformIcon = this.GetImage(model.Destination);
                // Stored tags are a delimited string; the helper turns them into the list the
                // dialog shows.
                model.ExistingTags = BatchConfigTagsUtil.ProcessDelimitedTags(configurationEntry.Tags);
                result = this.CreateSuccessResponse(model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                result = this.CreateErrorResponse<OriginalBatchConfigCopyModel>(
                    ServerErrorTitleKey,
                    ServerErrorMessageKey);
            }

            return result;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Copy_New_Batch_Configuration_Action")]
        public NotificationActionResult<Guid> CopyBatchConfiguration([FromBody] BatchConfigCopyModel model)
        {
            NotificationActionResult<Guid> result;
            try
            {
                IConfigurationRepository configurationRepository =
                    this._dataAccessDependencies.ConfigurationRepository;
                ConfigurationEntry configurationEntry = configurationRepository.GetById(model.OriginalConfigurationId);

                if (configurationEntry == null)
                {
                    throw new InvalidOperationException(
                        $"Configuration {model.OriginalConfigurationId} was not found.");
                }

                // Same naming rule as CopyToNewBatchConfiguration: an empty result means 100 names
                // were taken.
                string configurationName = this.GetUniqueConfigurationName(configurationEntry.ProjectId, model.Name);
                if (string.IsNullOrEmpty(configurationName))
                {
                    INotification warning = this.PublishUserWarningNotification(
                        NotificationMessage.Create(
                            "Error_Migration_WithThisName_CouldNotBeRunSuccessfullyInLast_60_Minutes"),
                        NotificationMessage.Create(
                            "Error_Duplicate_Connection_Name",
                            model.Name));
                    result = this.CreateErrorResponse<Guid>(warning);
                    return result;
                }

                Guid configurationId = configurationRepository.CopyBatchConfiguration(
                    model.OriginalConfigurationId,
                    configurationName,
                    model.CopyImportItems,
                    model.Tags,
                    this.Dependencies.UserInfoProvider.CurrentUser.UserId);
                
                // The copy's configuration is decrypted with the original id and encrypted again
                // with the new id.
                var copiedConfiguration = ConfigurationUtils.EncryptConfigurationString(ConfigurationUtils.DecryptConfigurationString(configurationRepository.GetById(configurationId).Configuration, model.OriginalConfigurationId.ToString()), configurationId.ToString());
                configurationRepository.UpdateConfigurationData(configurationId, copiedConfiguration, this.Dependencies.UserInfoProvider.CurrentUser.UserId);
                // Configuration files of the original are inserted again under the new id.
                foreach (var configurationFile in this._dependencies.ConfigurationFileRepository.GetConfigurationFiles(configurationEntry.Id))
                {
                    this._dependencies.ConfigurationFileRepository.Insert(new ConfigurationFile{ConfigurationId = configurationId, Data = configurationFile.Data, Name = configurationFile.Name}, this._dependencies.UserInfoProvider.CurrentUser.UserId);
                }

                this._serviceCaller.SendMessage(() => _primaryMigrationServiceClient.CreateDatabase(configurationId.ToString(), this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId.ToString(), false));

                INotification info = this.PublishUserInfoNotification(
                    NotificationMessage.Create("DuplicateConnectionSuccessCreate"),
                    NotificationMessage.Create("AvailableForImportName", configurationName));
                result = this.CreateSuccessResponse<Guid>(configurationId, info);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                result = this.CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Exported_Sample_Users_Action")]
        public HttpResponseMessage ExportSample()
        {
            var httpResponse = new HttpResponseMessage();

            try
            {
                Stream stream = this._userManager.ExportSample();

                httpResponse.Content = new StreamContent(stream);
                httpResponse.StatusCode = System.Net.HttpStatusCode.OK;
                httpResponse.Content.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
                httpResponse.Content.Headers.ContentDisposition =
                    new ContentDispositionHeaderValue("attachment") { FileName = "sample.csv" };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Exported_Sample_Users_Action", ex);
                httpResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
            }

            return httpResponse;
        }

        [HttpPost]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_RemoveProjectConnection_Action")]
        public NotificationActionResult RemoveProjectConnection([FromBody] int projectConnectionId)
        {
            NotificationActionResult result;
            try
            {
                ProjectConnectionEntry projectConnectionEntry =
                    this._projectConnectionRepository.GetById(projectConnectionId);
                // An unknown id removes nothing and still answers with success.
                if (projectConnectionEntry != null)
                {
                    ProjectEntry projectEntry = this._projectRepository.GetById(projectConnectionEntry.ProjectId);

                    IEnumerable<ProjectConnectionEntry> projectConnectionEntries =
                        this._projectConnectionRepository.GetProjectConnectionsByProjectId(projectConnectionEntry.ProjectId);

                    // A missing project gives a null customer id, which never equals the current
                    // customer, so it is refused like a foreign one.
                    if (projectEntry?.CustomerId != this._dependencies.UserInfoProvider.CurrentUser.CustomerId)
                    {
                        INotification warning = this.PublishUserWarningNotification(
                            NotificationMessage.Create("WarningTitle"),
                            NotificationMessage.Create("BatchConnectionRemoveFromOtherCustomer"));
                        return this.CreateErrorResponse(warning);
                    }
                    else if (projectConnectionEntries != null && projectConnectionEntries.Count() == 1)
                    {
                        INotification warning = this.PublishUserWarningNotification(
                            NotificationMessage.Create("WarningTitle"),
                            NotificationMessage.Create("BatchConnectionRemoveLastConnection"));
                        return this.CreateErrorResponse(warning);
                    }
                    else
                    {
                        this._projectConnectionRepository.Delete(projectConnectionId);
                    }
                }

                result = this.CreateSuccessResponse();
            }
            catch (SqlException ex)
            {
                Logger.Error(ex);
                // A SqlException with Number 50001 is shown as a connection-usage warning; every
                // other number gets the generic error.
                if (ex.Number == 50001)
                {
                    INotification warning = this.PublishUserWarningNotification(
                        NotificationMessage.Create("WarningTitle"),
                        NotificationMessage.Create("BatchConnectionRemoveCheckConnectionUsage"));
                    result = this.CreateErrorResponse(warning);
                }
                else
                {
                    result = this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                result = this.CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Check_If_Batch_Name_Exists")]
        public NotificationActionResult<bool> CheckIfBatchNameExists(string batchName, int destinationConnectionId)
        {
            bool exists;
            try
            {
                exists = false;
                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                Guid customerId = userInfo.CustomerId;
                Guid projectId = userInfo.ConfigurationInfo.ProjectId;
                IEnumerable<ProjectConnectionBatchesOverviewEntry> batchesOverviews =
                    this._projectConnectionRepository.GetProjectConnectionOverviewData(projectId, customerId);
                // Null rows and rows without a batch name are skipped before the names are
                // compared.
                exists = batchesOverviews.Any(
                    e =>
                        e != null && e.DestinationConnectionId == destinationConnectionId &&
                        !string.IsNullOrEmpty(e.BatchName) && e.BatchName.Equals(batchName, StringComparison.InvariantCultureIgnoreCase));
                return this.CreateSuccessResponse(exists);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Check_If_Batch_Name_Exists", ex);
                return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(default(AccessLevel))]
        [AuditAction("Audit_Check_If_Batch_Name_Exists")]
        public NotificationActionResult<bool> CheckIfEditBatchNameExists(string batchName, Guid configurationId)
        {
            bool exists;
            try
            {
                exists = false;
                UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
                Guid customerId = userInfo.CustomerId;
                Guid projectId = userInfo.ConfigurationInfo.ProjectId;
                IEnumerable<ProjectConnectionBatchesOverviewEntry> batchesOverviews =
                    this._projectConnectionRepository.GetProjectConnectionOverviewData(projectId, customerId);

                var currentConfiguration = this._dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
                
                // string.Equals accepts null names, so rows without a batch name simply do not
                // match.
                exists = batchesOverviews.Any(
                    e =>
                        e.ConfigurationId != configurationId &&
                        e.DestinationConnectionId == currentConfiguration.DestinationConnectionId &&
                        string.Equals(e.BatchName, batchName, StringComparison.InvariantCultureIgnoreCase));
                return this.CreateSuccessResponse(exists);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Check_If_Batch_Name_Exists", ex);
                return this.CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Option list for boolean filters: the true option first, then the false option, each with
        /// its nameKey.
        /// </summary>
        internal static object GetYesNoOptions()
        {
            return new[] { new { nameKey = "option_checked_true" , value = true }, new { nameKey = "option_checked_false", value = false } };
        }

        /// <summary>
        /// Turns the allowed import types into MigrateSelectedAs flags and the allowed export types
        /// into Add flags for one platform pair. For example, if Group is an allowed import type,
        /// MigrateSelectedAsGoogleGroup is true.
        /// </summary>
        private AllowedActionsModel BuildAllowedActionsModel(
            SourcePlatform sourcePlatform,
            DestinationPlatform destinationPlatform)
        {
            var importTypes = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(sourcePlatform, destinationPlatform);
            var exportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(sourcePlatform, destinationPlatform);

            return new AllowedActionsModel
            {
                MigrateSelectedAsGoogleGroup = importTypes.Contains(UserType.Group),
                MigrateSelectedAsUser = importTypes.Contains(UserType.User),
                MigrateSelectedAsResource = importTypes.Contains(UserType.Resource),
                MigrateSelectedAsPublicFolder = importTypes.Contains(UserType.PublicFolder),
                MigrateSelectedAsUnifiedGroup = importTypes.Contains(UserType.UnifiedGroup),
                MigrateSelectedAsMicrosoftTeam = importTypes.Contains(UserType.MicrosoftTeam),
                MigrateSelectedAsTeamSite = importTypes.Contains(UserType.TeamSite),
                MigrateSelectedToSharedDrive = importTypes.Contains(UserType.TeamDrive),
                AddResource = exportTypes.Contains(UserType.Resource),
                AddPublicFolder = exportTypes.Contains(UserType.PublicFolder),
                AddUnifiedGroup = exportTypes.Contains(UserType.UnifiedGroup),
                AddMicrosoftTeam = exportTypes.Contains(UserType.MicrosoftTeam),
                AddTeamSite = exportTypes.Contains(UserType.TeamSite),
                AddSharedDrive = exportTypes.Contains(UserType.TeamDrive),
                AddGroup = exportTypes.Contains(UserType.Group),
                AddDropboxTeamFolder = exportTypes.Contains(UserType.TeamSpaceFolder),
                AddGoogleSpace = exportTypes.Contains(UserType.GoogleSpace),
                AllowAutoImportBatchItems = this.AllowAutoImportBatchItems(sourcePlatform)
            };
        }
        
        /// <summary>
        /// Auto-import of batch items is allowed for every source platform except the one case
        /// label.
        /// </summary>
        private bool AllowAutoImportBatchItems(SourcePlatform sourcePlatform)
        {
            switch (sourcePlatform)
            {
                case SourcePlatform.Dropbox: // SlackBusiness and OneDriveForBusiness, also listed here, are no SourcePlatform of the domain
                    
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Guards every later .Value read on the entry's nullable connection ids; a connection
        /// removed from a batch makes callers fail here with a message naming the configuration.
        /// </summary>
        private void ValidateConfigurationHasSourceAndDestination(ConfigurationEntry configurationEntry)
        {
            if (!configurationEntry.SourceConnectionId.HasValue || !configurationEntry.DestinationConnectionId.HasValue)
            {
                throw new ArgumentNullException(
                    $"The configuration {configurationEntry.Id} does not have a source or destination connection anymore.");
            }
        }

        /// <summary>
        /// Keys are camel-cased grid column names, and the comparer ignores case, so the lowered
        /// names from GetUsers still match them.
        /// </summary>
        private void InitDictionaries()
        {
            this._filterNameToSortingValue =
                new Dictionary<string, Func<UserModel, object>>(StringComparer.OrdinalIgnoreCase)
                {
                    { "migrate", e => e.Migrate },
                    { "importName", e => e.ImportName },
                    { "exportName", e => e.ExportName },
                    { "isPriority", e => e.IsPriority },
                    { "name", e => e.Name },
                    { "description", e => e.Description },
                    { "password", e => e.Password },
                    { "documentsPath", e => e.DocumentsPath },
                    { "documentsDestinationPath", e => e.DocumentsDestinationPath },
                    { "archivePath", e => e.ArchivePath },
                    { "contacts", e => e.Contacts },
                    { "drive", e => e.Drive },
                    { "tasks", e => e.Tasks },
                    { "sites", e => e.Sites },
                    { "sendEmailOnComplete", e => e.SendEmailOnComplete },
                    { "channels", e => e.Channels },
                    { "mail", e => e.Mail },
                };
        }

        /// <summary>
        /// Removes the cached item list of a configuration, under the same formatted key
        /// GetMigrationTableUsers reads and writes.
        /// </summary>
        private void CleanSelectedFiltersCache(Guid configurationId)
        {
            string key = string.Format(Constants.SelectedUserItemsCacheKeyId, configurationId);
            this._cacheProvider.Remove(key);
        }

        /// <summary>
        /// Collects the tags of the current project's batches for one source connection and splits
        /// them on commas into distinct values; with no result from the repository, Tags keeps the
        /// model's default.
        /// </summary>
        private AvailableTagsModel GetBatchesAvailableTags(int sourceConnectionId)
        {
            Guid projectId = this._configControllerDependencies.CommonDependencies.UserInfoProvider.ProjectId;
            var availableTagsModel = new AvailableTagsModel();

            IEnumerable<string> existingTags = this._dataAccessDependencies.ConfigurationRepository.GetAllExistingProjectConfigurationTags(projectId, sourceConnectionId);

            if (existingTags != null)
            {
                availableTagsModel.Tags = LineSplitter.SplitAllDistinct(existingTags, ',');
            }

            return availableTagsModel;
        }

        /// <summary>
        /// Changes the import type of the chosen items. Because the template columns depend on the
        /// export type, items are grouped by their current export type and each group gets its own
        /// content flags.
        /// </summary>
        private void UpdateUsersMigrationType(ImportTypeChangeModel model)
        {
            // Items are loaded for the current configuration id so the given ids can be looked up
            // to find their export types.
            List<MigrationItem> users =
                this._userManager.GetConfigurationMigrationItems(
                    new Guid?(this._dependencies.ConfigurationProvider.CurrentConfigurationId));

            UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
            ConfigurationEntry configurationEntry =
                this._dataAccessDependencies.ConfigurationRepository.GetById(userInfo.ConfigurationInfo.ConfigurationId);

            this.ValidateConfigurationHasSourceAndDestination(configurationEntry);

            PlatformConnectionEntry destinationConnection =
                this._connectionRepository.GetById(configurationEntry.DestinationConnectionId.Value);
            MigrationPlatformExport migrationPlatformExport =
                (MigrationPlatformExport)this._connectionRepository.GetById(configurationEntry.SourceConnectionId.Value).Platform;
            var migrationPlatformImport = (MigrationPlatformImport)destinationConnection.Platform;

            // Ids not found among the configuration's items are dropped. For example, ids 1, 2 and
            // 3 where 1 and 3 are User and 2 is Resource give two groups and two
            // MigrationTypeChange calls.
            foreach (IGrouping<UserType, int> migrateTypeGrouping in from e in model.Ids
                                                                     select users.FirstOrDefault(f => f.Id == e) into migrateItems
                                                                     where migrateItems != null
                                                                     group migrateItems.Id by migrateItems.ExportType)
            {
                // The template item tells which content types apply to this export type and the
                // requested import type.
                var user = this.CreateUserModel(
                    migrationPlatformExport,
                    migrationPlatformImport,
                    migrateTypeGrouping.Key,
                    model.ImportType);
                // Each content flag the template turns on is ORed into the mask sent with the
                // group; columns the template leaves off stay unset.
                MigrationItemFlags flags = MigrationItemFlags.None;

                if (user.Mail)
                {
                    flags |= MigrationItemFlags.Mail;
                }

                if (user.Calendar)
                {
                    flags |= MigrationItemFlags.Calendar;
                }

                if (user.Contacts)
                {
                    flags |= MigrationItemFlags.Contacts;
                }

                if (user.Drive)
                {
                    flags |= MigrationItemFlags.Drive;
                }

                if (user.Notes)
                {
                    flags |= MigrationItemFlags.Notes;
                }

                if (user.Sites)
                {
                    flags |= MigrationItemFlags.Sites;
                }

                if (user.Tasks)
                {
                    flags |= MigrationItemFlags.Tasks;
                }

                this._userManager.MigrationTypeChange(userInfo.ConfigurationInfo.ConfigurationId, migrateTypeGrouping.ToList(), model.ImportType, flags);
            }
        }

        /// <summary>
        /// Writes one audit error listing the items whose history could not be cleared, as JSON
        /// ordered by item id; a null result writes nothing.
        /// </summary>
        private void AuditDeleteMigrationHistoryFailedItems(
            DeleteMigrationHistoryResult deleteMigrationHistoryResult)
        {
            if (deleteMigrationHistoryResult == null)
            {
                return;
            }

            string failedItemsString = JsonConvert.SerializeObject(
                deleteMigrationHistoryResult.FailedItems.OrderBy(e => e.ItemId));
            var message = AuditMessage.Create("Audit_ProvisionManagement_Delete_Migration_Failed_Items", deleteMigrationHistoryResult.AuditErrorMessage);
            // The exception text is the localized value of the message key followed by
            // Description.
            this._dependencies.AuditManager.AuditError(message, new Exception(this.Dependencies.LocalizationProvider.Get(message.Key + " Description")), failedItemsString);
        }

        /// <summary>
        /// Finds a batch name that no configuration of the project uses, ignoring case. It tries
        /// the name itself, then name-0, name-1 and so on up to name-98, and returns an empty
        /// string when all 100 are taken.
        /// </summary>
        private string GetUniqueConfigurationName(Guid projectId, string name)
        {
            var finalNameSb = new StringBuilder(name);
            const int MaximumAttemptsCount = 99;
            int attemptsCount = 0;
            bool exists = true;

            while (exists)
            {
                // The project's configurations are read again on every try, so each loop makes one
                // repository call.
                IEnumerable<ConfigurationEntry> configurationEntries =
                    this._dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId(projectId);
                if (!configurationEntries.Any(
                    e => string.Compare(e.Name, finalNameSb.ToString(), StringComparison.OrdinalIgnoreCase) == 0))
                {
                    exists = false;
                }
                else
                {
                    finalNameSb.Clear();
                    // Each suffix is added to the original name, not to the previous try, so names
                    // become name-0 and name-1 rather than name-0-1.
                    finalNameSb.Append($"{name}-{attemptsCount}");
                    attemptsCount++;
                    // After name-98 is found taken, the counter reaches 100 and the loop gives up
                    // before checking name-99.
                    if (attemptsCount > MaximumAttemptsCount)
                    {
                        return string.Empty;
                    }
                }
            }

            return finalNameSb.ToString();
        }

        /// <summary>
        /// Turns the allowed item types into filter options with localized names, sorted by name;
        /// the type is boxed to object so all options share one anonymous shape.
        /// </summary>
        private object GetMigrationItemTypeValuesForBootstrapFilter(List<UserType> possibleUserTypes)
        {
            return possibleUserTypes.Select(e =>
                    {
                        var typeModel = new MigrationItemTypeModel(this.Dependencies.LocalizationProvider, e);
                        return new { nameKey = typeModel.Name, value = (object)typeModel.Type };
                    })
                .OrderBy(e => e.nameKey)
                .ToArray();
        }

        /// <summary>
        /// Lists every UserType value as a batch type filter option, labelled with its
        /// UserTypeDescriptionAttribute text, valued by its enum name and sorted by label.
        /// </summary>
        private object GetBatchesEntityTypesValuesForBootstrapFilter()
        {
            return ListExtentions.ToList<UserType>(Enum.GetValues(typeof(UserType))).Select(e => new {nameKey = AttributesHelper.ReadEnumAttribute<UserTypeDescriptionAttribute>(e).Description, value = e.ToString()})
                .OrderBy(e => e.nameKey)
                .ToArray();
        }

        /// <summary>
        /// Lists every MigrationPhase value as a filter option, labelled by its description and
        /// valued by its enum name, sorted by label.
        /// </summary>
        private object GetBatchesPhaseValuesForBootstrapFilter()
        {
            return ListExtentions.ToList<MigrationPhase>(Enum.GetValues(typeof(MigrationPhase))).Select(e => new { nameKey = e.GetDescription(), value = e.ToString() })
                .OrderBy(e => e.nameKey)
                .ToArray();
        }

        /// <summary>
        /// One option per tag, the tag serving as both label and value, sorted by tag.
        /// </summary>
        private object GetBatchesTagsValuesForBootstrapFilter(AvailableTagsModel e)
        {
            return e.Tags.Select(d => new { nameKey = d, value = d }).OrderBy(f => f.nameKey).ToArray();
        }

        /// <summary>
        /// These status keys are exactly the strings BuildProjectConnectionSourceModel and
        /// CreateConnectionProjectConfiguration set on batches, so each option matches stored or
        /// derived statuses.
        /// </summary>
        private object GetBatchesStatusValuesForBootstrapFilter()
        {
            return new[]
                       {
                           new
                               {
                                   nameKey = "Status_Created",
                                   value = "Status_Created"
                               },

                           new
                               {
                                   nameKey = "Window_Progress",
                                   value = "Window_Progress"
                               },

                           new
                               {
                                   nameKey = "Status_Stopped",
                                   value = "Status_Stopped"
                               },
                           new
                               {
                                   nameKey = "Status_Completed",
                                   value = "Status_Completed"
                               },
                           new
                               {
                                   nameKey = "Status_Error",
                                   value = "Status_Error"
                               },
                       };
        }

        /// <summary>
        /// Returns the icon URL from the PlatformIconAttribute of a platform enum value, or null
        /// when the value has no such attribute.
        /// </summary>
        private string GetImage(Enum e)
        {
            return AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>(e)?.IconUrl;
        }

        /// <summary>
        /// Writes a freshly merged configuration back into its entry under the entry's name, stores
        /// it, and then asks the configuration provider for that configuration again with the
        /// second argument true.
        /// </summary>
        private void UpdateConfiguration(ConfigurationEntry configurationEntry, Configuration configuration)
        {
            configuration.ConfigurationName = configurationEntry.Name;
            
            // Serialization is keyed by the entry id, the same way
            // CreateConnectionProjectConfiguration serializes a new configuration.
            configurationEntry.Configuration = ConfigurationUtils.SerializeConfiguration(configuration, configurationEntry.Id);
            this._dataAccessDependencies.ConfigurationRepository.Update(
                configurationEntry,
                userId: this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId);
            this._configControllerDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(configurationEntry.Id, true);
        }

        /// <summary>
        /// Returns the items shown in the grid for a configuration, from the cache when possible,
        /// and stores a non-empty list in the cache for 60 minutes.
        /// </summary>
        private List<UserModel> GetMigrationTableUsers(Guid configurationId, bool isImporting)
        {
            UserInfo userInfo = this._configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser;
            // The entry is looked up by the user's current configuration id, while the cache key
            // below uses the configurationId argument.
            ConfigurationEntry configurationEntry =
                this._dataAccessDependencies.ConfigurationRepository.GetById(userInfo.ConfigurationInfo
                    .ConfigurationId);
            if (configurationEntry == null)
            {
                throw new InvalidOperationException(
                    $"Configuration {userInfo.ConfigurationInfo.ConfigurationId} was not found.");
            }

            // While an import runs, the cache is cleared and an empty list is returned, so the
            // grid never shows a half-imported list.
            if (isImporting)
            {
                this.CleanSelectedFiltersCache(configurationId);
                return new List<UserModel>();
            }
            
            string key = string.Format(Constants.SelectedUserItemsCacheKeyId, configurationId);
            var users = this._cacheProvider.Get<List<UserModel>>(key);

            // An empty cached list counts as a miss, so a batch with no items is reloaded on every
            // call.
            if (users == null || users.Count == 0)
            {
                // Before loading a typed batch, items of any other type are deleted from its
                // table, so the grid only ever holds the batch's type.
                if (configurationEntry.MigrationItemsBatchType.HasValue && configurationEntry.MigrationItemsBatchType != MigrationItemsBatchType.Dummy)
                {
                    this._dataAccessDependencies.MigrationItemRepository.DeleteMigrationItemsNotType(
                        configurationId,
                        userInfo.UserId,
                        (int)configurationEntry.MigrationItemsBatchType.Value);
                }

                var dbUsers = this._userManager.GetConfigurationMigrationItems();
                users = this._dependencies.Mapper.Map<List<UserModel>>(dbUsers);
            }

            // Only non-empty lists are cached, which keeps an empty result from hiding items
            // imported later.
            if (users != null && users.Count > 0)
            {
                this._cacheProvider.Add(key, users, DateTime.Now.AddMinutes(60));
            }

            return users;
        }

        /// <summary>
        /// Applies the grid's search text, its type, migrate and priority filters, and then each
        /// content flag that has a value; a null flag leaves the list unfiltered for it.
        /// </summary>
        private List<UserModel> ApplyFilters(List<UserModel> users, UserSearchModel searchModel)
        {
            if (!string.IsNullOrEmpty(searchModel.SearchText))
            {
                // Search text matches either the export or the import name as a case-insensitive
                // substring.
                users = users.FindAll(
                    e =>
                        e.ExportName.Contains(searchModel.SearchText, StringComparison.OrdinalIgnoreCase) ||
                        e.ImportName.Contains(searchModel.SearchText, StringComparison.OrdinalIgnoreCase));
            }

            // Shared with GetAllUserIdsFromFilters, so both actions apply the same type, migrate
            // and priority rules.
            users = this.ApplyFiltersToUserObjects(users, searchModel);
            
            if (searchModel.Mail.HasValue)
            {
                users = users.FindAll(e => e.Mail == searchModel.Mail.Value);
            }

            if (searchModel.Contacts.HasValue)
            {
                users = users.FindAll(e => e.Contacts == searchModel.Contacts.Value);
            }

            if (searchModel.Tasks.HasValue)
            {
                users = users.FindAll(e => e.Tasks == searchModel.Tasks.Value);
            }

            if (searchModel.Drive.HasValue)
            {
                users = users.FindAll(e => e.Drive == searchModel.Drive.Value);
            }

            if (searchModel.Sites.HasValue)
            {
                users = users.FindAll(e => e.Sites == searchModel.Sites.Value);
            }

            if (searchModel.Calendar.HasValue)
            {
                users = users.FindAll(e => e.Calendar == searchModel.Calendar.Value);
            }

            if (searchModel.Notes.HasValue)
            {
                users = users.FindAll(e => e.Notes == searchModel.Notes.Value);
            }

            if (searchModel.Channels.HasValue)
            {
                users = users.FindAll(e => e.Channels == searchModel.Channels.Value);
            }

            if (searchModel.SendEmailOnComplete.HasValue)
            {
                users = users.FindAll(e => e.SendEmailOnComplete == searchModel.SendEmailOnComplete.Value);
            }

            return users;
        }

        /// <summary>
        /// Filters by export types, import types, migrate and priority; a null or empty type list
        /// and a null flag each skip that filter.
        /// </summary>
        private List<UserModel> ApplyFiltersToUserObjects(List<UserModel> users, IUserTypeSettings searchModel)
        {
            if (CollectionHelpers.HasElements(searchModel.ExportUserTypes))
            {
                users = users.FindAll(e => searchModel.ExportUserTypes.Contains(e.ExportType));
            }

            if (CollectionHelpers.HasElements(searchModel.ImportUserTypes))
            {
                users = users.FindAll(e => searchModel.ImportUserTypes.Contains(e.ImportType));
            }

            if (searchModel.Migrate.HasValue)
            {
                users = users.FindAll(e => e.Migrate == searchModel.Migrate.Value);
            }

            if (searchModel.Priority.HasValue)
            {
                users = users.FindAll(e => e.IsPriority == searchModel.Priority.Value);
            }
            
            return users;
        }

        /// <summary>
        /// Builds the template item used for new items and type changes: Id -1, migrate on, content
        /// flags from the fields setup for the two platforms and the two types, and a fresh
        /// InternalId.
        /// </summary>
        private UserModel CreateUserModel(
            MigrationPlatformExport migrationPlatformExport,
            MigrationPlatformImport migrationPlatformImport,
            UserType exportBatchType,
            UserType importBatchType)
        {
            // An import type of UserType.OneDrive is remapped for the two destinations checked in
            // these branches, so the template carries a type that destination takes.
            if ((importBatchType == UserType.OneDrive) && PlatformHelper.IsGoogleImport(migrationPlatformImport))
            {
                importBatchType = UserType.Drive;
            }
            else if ((importBatchType == UserType.OneDrive) &&
                     (migrationPlatformImport == MigrationPlatformImport.SharePoint))
            {
                importBatchType = UserType.TeamSite;
            }

            Configuration configuration = this.Dependencies.ConfigurationProvider.Configuration;
            var isSharePointOnline = migrationPlatformImport == MigrationPlatformImport.SharePoint &&
                                     this._commonDependencies.ConfigurationProvider.Configuration.SharePointOnlineMigrationApi;
            
            // The recoverable-items option is set to None before the fields are computed, so the
            // template's columns never depend on it.
            configuration.ExchangeWsIncludeRecoverableMailItems = RecoverableItemsMigration.None;
            Dictionary<MigrationItemColumnName, bool> columnsConfiguration = MigrationItemPropertiesConfiguration.GetFieldsConfiguration(
                migrationPlatformExport,
                migrationPlatformImport,
                exportBatchType,
                importBatchType,
                configuration.ExchangeWsIncludeRecoverableMailItems,
                isSharePointOnline);
            // FirstOrDefault on a dictionary gives a default pair when the column is missing, so
            // any missing column leaves its flag false.
            var newUser = new UserModel
            {
                Id = -1,
                Migrate = true,
                Calendar = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Calendar).Value,
                Contacts = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Contacts).Value,
                Drive = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Drive).Value,
                Mail = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Mail).Value,
                Sites = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Sites).Value,
                Tasks = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Tasks).Value,
                Notes = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Notes).Value,
                Channels = columnsConfiguration.FirstOrDefault(e => e.Key == MigrationItemColumnName.Channels).Value,
                ExportType = exportBatchType,
                ImportType = importBatchType,
                InternalId = Guid.NewGuid().ToString()
            };
            
            return newUser;
        }

        /// <summary>
        /// Builds one source connection's entry for the overview: its batches with status from live
        /// or archived states, its platform details and whether an environment scan is running on
        /// it. Empty input gives null.
        /// </summary>
        private ProjectConnectionSourceModel BuildProjectConnectionSourceModel(
            IEnumerable<ProjectConnectionBatchesOverviewEntry> boundedData,
            IDictionary<string, MigrationProcessState> processStates,
            EnvironmentMigrationScanStatusModel scanStatus,
            Guid projectId)
        {
            if (!boundedData.Any())
            {
                return null;
            }

            // A null scan status, or a status not in progress, leaves every ScanRunning and
            // DomainScanRunning false.
            bool? environmentScanRunning = scanStatus?.Status.IsInProgress();
            
            var batches = new List<ConnectionBatchModel>();
            // Rows without a batch name are left out of the batch list but still count toward
            // boundedData, so a connection with no batches still gets a model with an empty list.
            foreach (ProjectConnectionBatchesOverviewEntry entry in boundedData.Where(e => IsValidEntry(e)).OrderBy(e => e.BatchName)) 
            {
                // When the overview row has no batch types, the stored batch type is loaded and
                // written as its number, with Dummy for none and empty text when the configuration
                // is missing.
                if (entry.BatchTypes == null)
                {
                    var configs = this._dataAccessDependencies.ConfigurationRepository.GetById(entry.ConfigurationId);
                    entry.BatchTypes = configs != null ? ((int) configs.MigrationItemsBatchType.GetValueOrDefault(MigrationItemsBatchType.Dummy)).ToString() : string.Empty;
                }

                var currentConnectionBatchModel = new ConnectionBatchModel(entry.Tags)
                {
                    ConfigurationId = entry.ConfigurationId,
                    BatchName = entry.BatchName ?? "None",
                    CreatedOn = entry.CreatedOn ?? Microsoft.IdentityModel.Tokens.EpochTime.DateTime(0),
                    EntityType = FormatEntityTypesValue(entry.BatchTypes, entry.MainBatchType),
                    Status = entry.Status,
                    Phase = entry.MigrationPhase.ToString(),
                    Archive = entry.Archive ?? 0,
                    CurrentState = MigrationProcessState.NotConfigured,
                    ScanRunning = environmentScanRunning.GetValueOrDefault() && scanStatus?.ConfigurationId == entry.ConfigurationId
                };

                MigrationProcessState currentState;
                // Live states are keyed by the configuration id as a string; a batch not in the
                // map stays NotConfigured.
                if (processStates.TryGetValue(currentConnectionBatchModel.ConfigurationId.ToString(), out currentState))
                {
                    currentConnectionBatchModel.CurrentState = currentState;
                }

                // An archived batch with no live state takes the state saved in its latest archive
                // summary, when that summary exists.
                if (currentConnectionBatchModel.Archive != 0 && currentConnectionBatchModel.CurrentState == MigrationProcessState.NotConfigured)
                {
                    var entryArchive = this._dataAccessDependencies.ArchiveStatisticMigrationRepository.GetLatestArchive(currentConnectionBatchModel.ConfigurationId);
                    if (entryArchive !=null && !string.IsNullOrEmpty(entryArchive.SerializedArchiveSummaryData))
                    {
                       var archiveSummary = JsonConvert.DeserializeObject<ArchiveSummaryData>(entryArchive.SerializedArchiveSummaryData);
                       currentConnectionBatchModel.CurrentState = archiveSummary.State;
                    }
                }

                // The status text follows the resolved state; states not listed here keep the
                // status text from the overview row.
                switch (currentConnectionBatchModel.CurrentState)
                {
                    case MigrationProcessState.NotConfigured:
                        currentConnectionBatchModel.Status = "Status_Created";
                        break;
                    case MigrationProcessState.LoadingItems:
                    case MigrationProcessState.SettingUpServer:
                    case MigrationProcessState.Queued:
                    case MigrationProcessState.CheckingState:
                        currentConnectionBatchModel.Status = "Window_Progress";
                        break;
                    case MigrationProcessState.Stopped:
                        currentConnectionBatchModel.Status = "Status_Stopped";
                        break;
                    case MigrationProcessState.Completed:
                        currentConnectionBatchModel.Status = "Status_Completed";
                        break;
                    case MigrationProcessState.CompletedWithErrors:
                        currentConnectionBatchModel.Status = "Status_Error";
                        break;
                }

                batches.Add(currentConnectionBatchModel);
            }

            // Source details come from the first row, which every row of boundedData shares
            // because they were grouped by source connection id.
            var overview = boundedData.First();
            
            var sourcePlatform = (MigrationPlatformExport)overview.SourcePlatformId;
            string platformName = PoweredBy.Common.Helpers.DescriptionAttr(sourcePlatform);
            var model = new ProjectConnectionSourceModel
            {
                ProjectConnectionId = overview.ProjectConnectionId,
                SourceConnectionId = overview.SourceConnectionId,
                SourceDomain = overview.SourceDomain,
                SourcePlatformName = platformName,
                SupportBatchScan = SummaryController.CheckIsEnvironmentScanAvailable(PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(sourcePlatform)),
                Batches = batches,
                SourcePlatform = sourcePlatform,
                SourcePlatformIcon = this.GetImage(sourcePlatform),
                SourceConnectionName = overview.SourceName,
            };

            // DomainScanRunning is true when the running scan's configuration belongs to this
            // project and to this source connection.
            if (environmentScanRunning.GetValueOrDefault() && scanStatus?.ConfigurationId != null)
            {
                var selectedConfig = this._dataAccessDependencies.ConfigurationRepository.GetShortInfo(
                    scanStatus.ConfigurationId);
                model.DomainScanRunning = selectedConfig.ProjectId == projectId &&
                                    model.SourceConnectionId == selectedConfig.SourceConnectionId;
            }
            
            return model;
        }

        /// <summary>
        /// Turns a stored list of batch type numbers separated by semicolons into their
        /// descriptions joined by semicolons. When the main type is Dummy the result is wrapped in
        /// parentheses.
        /// </summary>
        private string FormatEntityTypesValue(string persistedEntityTypes, MigrationItemsBatchType mainEntityType)
        {
            if (string.IsNullOrEmpty(persistedEntityTypes))
            {
                return string.Empty;
            }

            // Parts that are not integers are skipped; a number whose enum value has no
            // description adds a null, which string.Join writes as an empty part.
            var ints = persistedEntityTypes.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var entityTypes = new List<string>();
            foreach (var s in ints)
            {
                if (int.TryParse(s, out var intValue))
                {
                    var value = AttributesHelper.ReadEnumAttribute<UserTypeDescriptionAttribute>((MigrationItemsBatchType)intValue)?.Description;
                    entityTypes.Add(value);
                }
            }

            if (mainEntityType == MigrationItemsBatchType.Dummy)
            {
                return $"({string.Join(";", entityTypes)})";
            }

            return string.Join(";", entityTypes);
        }

        /// <summary>
        /// A batch row counts only when it has a non-empty name.
        /// </summary>
        private bool IsValidEntry(ProjectConnectionBatchesOverviewEntry e)
        {
            return !string.IsNullOrEmpty(e.BatchName);
        }

        /// <summary>
        /// Returns the running migrations as a map from configuration id string to state, blocking
        /// on the client call; the overview reads it through the service caller.
        /// </summary>
        private Dictionary<string,MigrationProcessState> GetRunningOverallMigration()
        {
            return this._primaryMigrationServiceClient.GetRunningOverallMigrations().Result;
        }
    }
}
