/*
 * Serves the web API actions behind a migration's progress page: starting a run, stopping it,
 * restarting or cancelling one item or a batch of failed or successful items, building and
 * downloading report files, and reading volume-cap status. Most actions first ask the migration
 * service for the process state through ServiceCaller, send a command only when that state allows
 * it, and then publish a customer notification. Statistics views are built from the
 * total-statistics reader, the process history and the archive repositories, and a
 * per-configuration summary is cached while a process exists. A start runs through
 * StartConnectionMigration, then the guards in MakeStart, then
 * NoMigrationProcessDatabaseExistsHandler, which prepares the process, starts it and clears
 * progress caches.
 */
using AutoMapper;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Reports;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.Core.ParallelMigration;
using mireza.Migration.Core.TotalStats;
using Newtonsoft.Json;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.Utils;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Progress;
using PoweredBy.Web.Models.Statistics;
using PoweredBy.Web.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;

namespace PoweredBy.Web.Controllers.Connections
{
    public partial class ConnectionBatchesProgressController : BaseApiController
    {
        /// <summary>
        /// Passed to ValidateConfiguration in MakeStart together with configControllerDependencies;
        /// it takes no other part in this class.
        /// </summary>
        private readonly PoweredBy.Domain.UsersExport.IUserManager _userManager;
        /// <summary>
        /// Holds the cached SummaryTotalInfo and the worker and database progress-log entries; the
        /// keys come from the getCacheKeyFor* helpers, so changing a key format also changes what
        /// removeStartProgressCache clears.
        /// </summary>
        private readonly ICacheProvider cacheProvider;
        /// <summary>
        /// Supplies MigrationService, ServiceCaller, the localization and user-info providers, the
        /// license manager and the configuration provider that most actions reach through the
        /// properties and helpers below.
        /// </summary>
        private readonly IConfigControllerDependencies configControllerDependencies;
        private readonly Domain.Interfaces.IDataAccessDependencies dataAccessDependencies;
        private readonly IConfigurationPreprocessor configurationPreprocessor;
        /// <summary>
        /// Maps a result column name to a function that reads that value from a
        /// MigrationResultData, so a column can be rendered by looking up its name instead of
        /// switching on it.
        /// </summary>
        private readonly Dictionary<string, Func<MigrationResultData, object>> dynamicRenderersForResult;
        private readonly IVolumeCapRequester volumeCapRequester;
        private readonly IVolumeSizeValidator volumeSizeValidator;
        /// <summary>
        /// Gates both the start of a migration (a running coexistence blocks it) and whether the
        /// cleanup-contacts option is offered after a run.
        /// </summary>
        private readonly IOfficeCoExistenceUtils officeCoExistenceUtils;
        private readonly IGrpcClientsFactory grpcClientsFactory;
        private readonly IFeaturesConfiguration featuresConfiguration;
        private readonly Domain.Interfaces.IConnectionConfigurationHelper connectionConfigurationHelper;
        /// <summary>
        /// Injected separately from dataAccessDependencies.StatisticMigrationRepository; in this
        /// class it only serves the parallel-stats state query in collectStatisticsViewModel.
        /// </summary>
        private readonly PoweredBy.DataAccess.Repositories.Interfaces.IStatisticMigrationRepository statisticMigrationRepository;
        /// <summary>
        /// Each injected argument is checked and throws ArgumentNullException when null;
        /// featuresConfiguration is the one field not taken from a parameter.
        /// </summary>
        public ConnectionBatchesProgressController(PoweredBy.Domain.UsersExport.IUserManager userManager,
            IConfigControllerDependencies configControllerDependencies,
            Domain.Interfaces.IDataAccessDependencies dataAccessDependencies,
            ICacheProvider cacheProvider,
            IConfigurationPreprocessor configurationPreprocessor,
            PoweredBy.Domain.VolumeSizeValidator.IVolumeCapRequester volumeCapRequester,
            PoweredBy.Domain.VolumeSizeValidator.IVolumeSizeValidator volumeSizeValidator,
            MelveVia.Grpc.Clients.Interfaces.IGrpcClientsFactory grpcClientsFactory,
            PoweredBy.Domain.CoExistence.IOfficeCoExistenceUtils officeCoExistenceUtils,
            Domain.Interfaces.IConnectionConfigurationHelper connectionConfigurationHelper,
            PoweredBy.DataAccess.Repositories.Interfaces.IStatisticMigrationRepository statisticMigrationRepository)
            : base(configControllerDependencies.CommonDependencies)
        {
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            this.configControllerDependencies = configControllerDependencies ?? throw new ArgumentNullException(nameof(configControllerDependencies));
            this.dataAccessDependencies = dataAccessDependencies ?? throw new ArgumentNullException(nameof(dataAccessDependencies));
            this.configurationPreprocessor = configurationPreprocessor ?? throw new ArgumentNullException(nameof(configurationPreprocessor));
            this.volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
            this.volumeSizeValidator = volumeSizeValidator ?? throw new ArgumentNullException(nameof(volumeSizeValidator));
            this.officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
            this.grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            this.connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            // Read from the base class Dependencies rather than injected, so it is assigned
            // without a null check.
            this.featuresConfiguration = Dependencies.FeaturesConfiguration;
            this.statisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
            // Most keys come from nameof, so renaming a MigrationResultData property renames its
            // key as well; the literal key "Type" reads the Code property, so a column called Type
            // shows the result code.
            this.dynamicRenderersForResult = new Dictionary<string, Func<MigrationResultData, object>>
            {
                { nameof(MigrationResultData.UserId), e => (object)e.UserId },
                { nameof(MigrationResultData.Id), e => (object)e.Id },
                { nameof(MigrationResultData.Details), e => (object)e.Details },
                { "Type", e => (object)e.Code },
                { nameof(MigrationResultData.DetailedType), e => (object)e.DetailedType },
                { nameof(MigrationResultData.Reason), e => (object)e.Reason },
                { nameof(MigrationResultData.ShowDetails), e => (object)e.ShowDetails },
            };
        }

        /// <summary>
        /// The logger's name comes from StringResolver rather than a literal.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(StringResolver.ResolveString(-755318789));

        /// <summary>
        /// Reads the customer of the signed-in user on each call; it is used only in debug log
        /// lines.
        /// </summary>
        private Guid GetCustomerId()
        {
            return GetUserInfoProvider().CurrentUser.CustomerId;
        }

        /// <summary>
        /// Loads the configuration from the shared configuration provider and then overwrites its
        /// database connection settings with those of this application's connection factory before
        /// handing it back.
        /// </summary>
        private Configuration prepareConfigurationForStartMigration(Guid configurationId)
        {
            Configuration configuration = configControllerDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(configurationId);

            configuration.SqlConnectionString = this.Dependencies.ConnectionFactory.ConnectionString;
            configuration.DatabaseProvider = this.Dependencies.ConnectionFactory.DatabaseProvider;
            // ApplicationName is set to the configuration id as a string, the same string used
            // elsewhere as the migration process id and as the applicationName of statistics
            // queries.
            configuration.ApplicationName = configurationId.ToString();

            return configuration;
        }

        /// <summary>
        /// rule: include a cap state info only if a migration is running
        /// </summary>
        /// <param name="migrationStateInfo"></param>
        /// <param name="configurationId"></param>
        /// <returns></returns>
        private VolumeCapModel GetCompletedStateMigrationVolumeCapModel(MigrationStateInfoExtended migrationStateInfo, Guid configurationId)
        {
            // A fresh model is returned untouched when the process is not running or the cap is
            // inactive, so its fields hold their defaults and IsOver is false.
            VolumeCapModel volumeCapModel = new VolumeCapModel();

            // The && stops at the first false test, and IsVolumeCapActive returns false for a null
            // VolumeCapState, so the reads of VolumeCapState inside this block always see a
            // non-null object.
            if (migrationStateInfo.MigrationStateInfo.State == MigrationProcessState.Running && IsVolumeCapActive(migrationStateInfo.VolumeCapState))
            {
                // Only SoftLimitReached and HardLimitReached count as over; ApproachingSoftLimit
                // makes the cap active but leaves IsOver false.
                volumeCapModel.IsOver = migrationStateInfo.VolumeCapState.Status == VolumeCapStatus.SoftLimitReached || migrationStateInfo.VolumeCapState.Status == VolumeCapStatus.HardLimitReached;
                volumeCapModel.Capped = migrationStateInfo.VolumeCapState.Capped;
                // CapSize is a byte count turned into display text once and reused by every
                // message below.
                string capSize = StringUtil.GetFormattedBytes(migrationStateInfo.VolumeCapState.CapSize);

                switch (migrationStateInfo.VolumeCapState.Status)
                {
                    case VolumeCapStatus.ApproachingSoftLimit:

                        // The remaining amount is the cap minus the document size in bytes,
                        // formatted the same way; for example a cap of 10 GB with 7.5 GB of
                        // documents yields the text for 2.5 GB.
                        string sizeLeft = StringUtil.GetFormattedBytes(migrationStateInfo.VolumeCapState.CapSize - migrationStateInfo.VolumeCapState.SizeDocuments);

                        volumeCapModel.Message = PoweredBy.Common.Models.VolumeCap.VolumeCapMessages.LimitRemainingMessage(sizeLeft, capSize, migrationStateInfo.VolumeCapState.Trial);

                        break;

                    case VolumeCapStatus.SoftLimitReached:

                        volumeCapModel.Message = PoweredBy.Common.Models.VolumeCap.VolumeCapMessages.LimitOverMigrationWillAbortedMessage(capSize, migrationStateInfo.VolumeCapState.Trial);

                        break;

                    case VolumeCapStatus.HardLimitReached:

                        volumeCapModel.Message = PoweredBy.Common.Models.VolumeCap.VolumeCapMessages.VolumeExceededMessage(capSize, migrationStateInfo.VolumeCapState.Trial);

                        break;

                    default:
                        // Reached only for statuses other than the three above, and
                        // IsVolumeCapActive admits those statuses only for trial caps, so this
                        // branch handles a trial that has not hit any limit yet.
                        if (migrationStateInfo.VolumeCapState.Trial)
                        {
                            volumeCapModel.Message = StringResolver.ResolveString(-755345414);
                        }

                        break;
                }
            }

            return volumeCapModel;
        }

        /// <summary>
        /// Returns the Name of the configuration entry, which is what notifications and report file
        /// names show as the project domain; an unknown id makes config null and the Name read
        /// throws, which every caller catches in its own handler.
        /// </summary>
        private string getProjectDomain(Guid ConfigurationId)
        {
            var config = dataAccessDependencies.ConfigurationRepository.GetById(ConfigurationId);

            return config.Name;
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Restart_MigrateItem_Action")]
        public NotificationActionResult RestartMigrateItem([FromBody] [ConfigBinding(ColumnRole.Model)] RestartMigrationItemParameters parameters)
        {
            // RestartMigrateItem only acts while the process is running; then it sends a restart
            // command for one item and publishes a notification naming the item and the
            // configuration.
            try
            {
                // The item id arrives in the normalized form used by the client and must be turned
                // back into its internal form before it goes into the command and the
                // notification.
                parameters.Id = EncodeUtil.DeNormalizeInternalData(parameters.Id);

                // SendMessageAsync is used here to get the state value back synchronously; any
                // state but Running skips the command and goes to the log line below.
                if (this.ServiceCaller.SendMessageAsync(() => this.MigrationService.GetMigrationProcessState(parameters.ConfigurationId.ToString())) == MigrationProcessState.Running)
                {
                    this.ServiceCaller.SendCommand(() => this.MigrationService.RestartMigrateItem(new ItemToMigrate
                    {
                        MigrationProcessId = parameters.ConfigurationId.ToString(),
                        Id = parameters.Id,
                        EnableTrace = parameters.EnableTrace,
                        ParallelMigrationType = parameters.ParallelMigrationType
                    }));

                    string projectDomain = getProjectDomain(parameters.ConfigurationId);

                    return new NotificationActionResult(
                        this.PublishCustomerInfoNotification(
                            NotificationMessage.Create(StringResolver.ResolveString(-755345218), null),
                            NotificationMessage.Create(StringResolver.ResolveString(-755345044),
                                parameters.Id, projectDomain)),
                        this.Dependencies.LocalizationProvider)
                    {
                        Status = new Status()
                        {
                            Success = true
                        }
                    };
                }

                // After this log line the method leaves the try and returns Success = true with no
                // notification, so a caller cannot tell from Status alone that nothing was
                // restarted.
                Logger.Info("Can't restart migration item with Id_=_{0}, ConfigurationId_=_{1}", parameters.Id, parameters.ConfigurationId);
            }
            catch (PoweredBy.MigrationInterface.ServiceCommunicationException ex)
            {
                // Communication failures and all other exceptions are audited under the same key;
                // they differ only in the localized message, "cannot connect" here and "unexpected
                // error" in the general handler below.
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_CantConnectToServer"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_UnexpectedErrorOnServer"));
            }

            // Shared result for the not-running path; it carries no notification.
            return new NotificationActionResult
            {
                Status = new MelveVia.Grpc.Common.Models.Status
                {
                    Success = true
                }
            };
        }
        
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Restart_Migration_Item_Error")]
        public NotificationActionResult BulkRestartMigrationItemsByState([FromBody] [ConfigBinding(ColumnRole.Model)] BulkRestartMigrationItemsParameters parameters)
        {
            try
            {
                // Only Failed and Success states are kept, so [Failed, Running, Success] becomes
                // [Failed, Success] and [Running] becomes empty; a null parameters or States gives
                // null, and both null and empty skip all work and return success.
                List<MigrationState> states = parameters?.States?.Where(e => e == MigrationState.Failed || e == MigrationState.Success).ToList();

                if (states != null && CollectionHelpers.HasElements(states))
                {
                    // A page size of int.MaxValue on page 0 fetches every matching item in one
                    // call, so the whole set of failed or successful items for the configuration
                    // is loaded before the state check.
                    var trackedItems = dataAccessDependencies.StatisticMigrationRepository.GetMigrationItemsStatistics(
                        applicationName: parameters.ConfigurationId.ToString(),
                        pageSize: int.MaxValue,
                        pageNumber: 0,
                        sortColumn: null,
                        sortDirection: SortDirection.Desc,
                        filter: null,
                        states: states).Items;

                    if (trackedItems != null && trackedItems.Any())
                    {

                        // The state is checked after the repository query, so items are read even
                        // when the process turns out not to be running.
                        if (ServiceCaller.SendMessageAsync(() => this.MigrationService.GetMigrationProcessState(parameters.ConfigurationId.ToString())) == MigrationProcessState.Running)
                        {
                            // The request carries the UserId of each tracked item as a list, in
                            // repository order and without removing repeats.
                            var resetItemsRequest = new BulkRestartMigrationItems()
                            {
                                MigrationProcessId = parameters.ConfigurationId.ToString(),
                                EnableTrace = parameters.EnableTrace,
                                UserIds = trackedItems.Select(e => e.UserId).ToList()
                            };

                            ServiceCaller.SendCommand(() => this.MigrationService.BulkRestartMigrationItems(resetItemsRequest));

                            string projectDomain = getProjectDomain(parameters.ConfigurationId);

                            return
                                new NotificationActionResult(
                                    PublishCustomerInfoNotification(
                                        NotificationMessage.Create(StringResolver.ResolveString(-755344772), null),
                                        NotificationMessage.Create(StringResolver.ResolveString(-755344859), projectDomain)),
                                    this.Dependencies.LocalizationProvider)
                                {
                                    Status = new MelveVia.Grpc.Common.Models.Status
                                    {
                                        Success = true
                                    }
                                };
                        }

                        // Logged when items exist but the process is not running; the method then
                        // falls through to the plain success result.
                        Logger.Info("Can't restart migration items for {0}", parameters.ConfigurationId);
                    }
                }
            }
            catch (PoweredBy.MigrationInterface.ServiceCommunicationException ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_CantConnectToServer"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_UnexpectedErrorOnServer"));
            }

            // Reached when the filtered state list is empty, no items match, or the process is not
            // running; all three return success without a notification.
            return new NotificationActionResult
            {
                Status = new MelveVia.Grpc.Common.Models.Status
                {
                    Success = true
                }
            };
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Cancel_Migrate_Item_Action")]
        public NotificationActionResult CancelMigrateItem([FromBody] [ConfigBinding(ColumnRole.Model)] MigrationItemParameters parameters)
        {
            try
            {
                // As in RestartMigrateItem, the normalized id from the client is turned back into
                // its internal form before use.
                parameters.Id = EncodeUtil.DeNormalizeInternalData(parameters.Id);

                // Cancelling an item is only sent while the process is running; unlike a restart,
                // the stop command carries no EnableTrace flag.
                if (this.ServiceCaller.SendMessageAsync(() => this.MigrationService.GetMigrationProcessState(parameters.ConfigurationId.ToString())) == MigrationProcessState.Running)
                {
                    this.ServiceCaller.SendCommand(() => this.MigrationService.StopMigrationItem(new ItemToMigrate
                    {
                        MigrationProcessId = parameters.ConfigurationId.ToString(),
                        Id = parameters.Id,
                        ParallelMigrationType = parameters.ParallelMigrationType
                    }));

                    string projectDomain = getProjectDomain(parameters.ConfigurationId);

                    return new NotificationActionResult
                    (
                        this.PublishCustomerInfoNotification
                        (
                            NotificationMessage.Create(StringResolver.ResolveString(-755344573), null),
                            NotificationMessage.Create(StringResolver.ResolveString(-755344590), parameters.Id, projectDomain)
                        ),
                        this.Dependencies.LocalizationProvider
                    )
                    {
                        Status = new MelveVia.Grpc.Common.Models.Status
                        {
                            Success = true
                        }
                    };
                }
                else
                {
                    // Only logs; the method then returns the plain success result after the try
                    // block.
                    Logger.Info("Can't stop migrate item with Id_=_{0}, ConfigurationId_=_{1}", parameters.Id, parameters.ConfigurationId);
                }
            }
            catch (PoweredBy.MigrationInterface.ServiceCommunicationException ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_CantConnectToServer"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_UnexpectedErrorOnServer"));
            }

            return new NotificationActionResult
            {
                Status = new MelveVia.Grpc.Common.Models.Status
                {
                    Success = true
                }
            };
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Stop_Migration_Action")]
        public NotificationActionResult StopMigration([ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
        {
            try
            {
                // The request is built from the current user context and configuration id; only
                // its ApplicationName is used, as the target of the Stop command.
                var spRequest = PoweredBy.Web.Helpers.MigrationRequestHelper.BuildBaseServiceRequest(configControllerDependencies.CommonDependencies.UserContext, configurationId);

                // Fetches the process state before deciding whether a Stop command is needed.
                var state = this.getMigrationProcessState(configurationId.ToString());

                string projectDomain = getProjectDomain(configurationId);

                NotificationMessage mainMessage;
                NotificationMessage addMessage;
                // Stop is sent for Running, Pending and Paused only; Stopping, None and the
                // finished states skip the command and publish the second pair of messages
                // instead.
                if (state == MigrationProcessState.Running || state == MigrationProcessState.Pending ||
                    state == MigrationProcessState.Paused)
                {
                    Logger.Debug("Data comparison inprogress or pending. Stopping the worker {0}", configurationId);

                    this.ServiceCaller.SendCommand(() => this.MigrationService.Stop(spRequest.ApplicationName));

                    mainMessage = NotificationMessage.Create(StringResolver.ResolveString(-755344183), null);
                    addMessage = NotificationMessage.Create(StringResolver.ResolveString(-755344201), projectDomain);
                }
                else
                {
                    mainMessage = NotificationMessage.Create(StringResolver.ResolveString(-755344029), null);
                    addMessage = NotificationMessage.Create(StringResolver.ResolveString(-755344048), projectDomain);

                    // Logs the state that prevented a stop along with the customer and
                    // configuration for diagnosis.
                    Logger.Debug("Data comparison state {0}, for user {1} cofigId {2}", state, GetCustomerId(), configurationId);
                }

                // Both branches publish a notification built from the chosen pair of messages with
                // MetaType.None.
                INotification notification = this.PublishCustomerInfoNotification(mainMessage, addMessage, PoweredBy.Common.Notification.MetaType.None);

                // Status is true in both branches, including when no stop command was sent because
                // the process was not active.
                return new NotificationActionResult(notification, this.Dependencies.LocalizationProvider)
                {
                    Status = new MelveVia.Grpc.Common.Models.Status(true)
                };
            }
            catch (PoweredBy.MigrationInterface.ServiceCommunicationException ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_CantConnectToServer"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse("Audit_Stop_MigrationError", this.GetLocalizationProvider().Get("Audit_UnexpectedErrorOnServer"));
            }
        }

        /// <summary>
        /// Builds entity to see a migration complete info model
        /// </summary>
        /// <param name="totalMigrationData"></param>
        /// <param name="configurationId"></param>
        /// <param name="archiveEntry"></param>
        /// <returns></returns>
        public MigrationCompleteSummary MigrationCompleteSummary(TotalMigrationDataModel totalMigrationData, Guid configurationId, ArchiveEntry archiveEntry)
        {
            // Fills the summary step by step inside one try; an exception, such as a null Summary,
            // a null image path or an unparseable percentage, is only logged, and the model comes
            // back with the fields set before the failure.
            MigrationCompleteSummary model = new MigrationCompleteSummary();
            var localizationProvider = configControllerDependencies.CommonDependencies.LocalizationProvider;

            // Additional info about cofiguration
            try
            {
                // Main platforms info
                model.SourcePlatform = totalMigrationData.TotalStatistics.Summary.SourcePlatform;
                model.DestinationPlatform = totalMigrationData.TotalStatistics.Summary.DestinationPlatform;

                // Platforms iamges
                model.SourcePlatformImage = totalMigrationData.TotalStatistics.Summary.SourcePlatformImage;
                model.DestinationPlatformImage = totalMigrationData.TotalStatistics.Summary.DestinationPlatformImage;
                // The grayscale image path is derived from the color one by plain text
                // replacement, so a name like x_color.png becomes x_grayscale.png; a path without
                // "color" is returned unchanged.
                model.SourcePlatformImageGrayscale = totalMigrationData.TotalStatistics.Summary.SourcePlatformImage.Replace("color", "grayscale");
                model.DestinationPlatformImageGrayscale = totalMigrationData.TotalStatistics.Summary.DestinationPlatformImage.Replace("color", "grayscale");

                // Users info
                model.UsersFailedCount = totalMigrationData.TotalStatistics.Summary.FailedUsers;
                model.UsersSuccessCount = totalMigrationData.TotalStatistics.Summary.CompletedUsers;

                // Percentage
                model.SuccessPercentage = float.Parse(totalMigrationData.TotalStatistics.ImportSuccessPercentage.TrimEnd('%'));

                // Statistics Information
                model.StatisticsInformation = string.Format(localizationProvider.Get("Common_StatisticSummary"), totalMigrationData.TotalStatistics.Summary.StartMigrationTime, totalMigrationData.TotalStatistics.Summary.RunningTime);

                // Speed Summary
                if (totalMigrationData.TotalStatistics.Summary.AverageThroughputRate > 0)
                {
                    // A positive average throughput rate selects the template that also shows the
                    // throughput; a zero rate uses the template with the import average only.
                    model.SpeedSummary = string.Format(localizationProvider.Get("Common_SpeedSummary"), totalMigrationData.TotalStatistics.Summary.AverageImport, totalMigrationData.TotalStatistics.Summary.AverageThroughput);
                }
                else
                {
                    model.SpeedSummary = string.Format(localizationProvider.Get("Common_SpeedSummary_NoThroughput"), totalMigrationData.TotalStatistics.Summary.AverageImport);
                }

                // Statistics summary: Success Count / Size Exported / Matching Rate
                if (totalMigrationData.TotalStatistics.SizeImported > 0)
                {
                    // The branch is chosen on SizeImported; when it is zero the template without a
                    // size argument is used.
                    model.StatisticsSummary = string.Format(localizationProvider.Get("Summary_Statistics_Summary"), totalMigrationData.TotalStatistics.TotalImportSuccess, totalMigrationData.TotalStatistics.SizeExportedFormatted, totalMigrationData.TotalStatistics.ImportSuccessPercentage);
                }
                else
                {
                    model.StatisticsSummary = string.Format(localizationProvider.Get("Summary_Statistics_Summary_not_Size_Exported"), totalMigrationData.TotalStatistics.TotalImportSuccess, totalMigrationData.TotalStatistics.ImportSuccessPercentage);
                }

                // Success
                model.UsersSuccess = string.Format(localizationProvider.Get("Summary_Success_Status"), totalMigrationData.TotalStatistics.Summary.CompletedUsers, totalMigrationData.TotalStatistics.Summary.TotalItems, totalMigrationData.TotalStatistics.Summary.FailedUsers);

                // Href for download the full result info
                if (archiveEntry != null && archiveEntry.Id > 0)
                {
                    // A download link is built only for a stored archive with a positive id, using
                    // the configuration id and that archive id.
                    model.DownloadResults = string.Format(localizationProvider.Get("DownloadResult_Link"), configurationId, archiveEntry.Id);

                    if (!string.IsNullOrEmpty(archiveEntry.SerializedArchiveSummaryData))
                    {
                        // The archive's stored summary is JSON; the volume-cap block is shown only
                        // when it has VolumeCap data, a Completed state and the VolumeCapExceeded
                        // stop reason.
                        ArchiveSummaryData archiveSummaryData = JsonConvert.DeserializeObject<ArchiveSummaryData>(archiveEntry.SerializedArchiveSummaryData);

                        if (archiveSummaryData.VolumeCap != null && archiveSummaryData.State == MigrationProcessState.Completed && archiveSummaryData.StopReason == StopReason.VolumeCapExceeded)
                        {
                            // Show the volume exceeded block
                            (string title, string message) = PoweredBy.Common.Models.VolumeCap.VolumeCapMessages.VolumeCapExceededMessage(StringUtil.GetFormattedBytes(archiveSummaryData.VolumeCap.CapSize), StringUtil.GetFormattedBytes(archiveSummaryData.VolumeCap.SizeDocuments));
                            // IsOver compares raw byte counts: a 10 GB cap with 10 GB of documents
                            // is over, and one with 9 GB is not.
                            model.VolumeCap = new VolumeCapExceededModel()
                            {
                                IsOver = archiveSummaryData.VolumeCap.SizeDocuments >= archiveSummaryData.VolumeCap.CapSize,
                                SubTitle = title,
                                Message = message
                            };

                            // Setting the title here keeps the generic status title below from
                            // replacing it.
                            model.Title = string.Format(localizationProvider.Get("Common_ProjectDomainMigrationStop"), totalMigrationData.TotalStatistics.Summary.ProjectDomain);
                        }
                    }
                }

                // Applies the default title, built from the project domain and process state text,
                // whenever the volume-cap branch did not set one.
                if (string.IsNullOrEmpty(model.Title))
                {
                    model.Title = string.Format(localizationProvider.Get("Summary_Configuration_Status"), totalMigrationData.TotalStatistics.Summary.ProjectDomain, totalMigrationData.ProcessState);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return model;
        }

        /// <summary>
        /// Removes the worker and database progress-log entries for the configuration and archive
        /// in parameters, and the cached summary, so the next progress request rebuilds them.
        /// </summary>
        private void removeStartProgressCache(ProgressParameters parameters)
        {
            this.cacheProvider.Remove(getCacheKeyForWorkerLogProgress(parameters));
            this.cacheProvider.Remove(getCacheKeyForDbLogProgress(parameters));

            this.cacheProvider.Remove(getCacheKeyForMigrationSummary(parameters.ConfigurationId));
        }

        /// <summary>
        /// The three flags passed to preparation come from Mode: check users only, restart failed
        /// users and restart failed items; any other mode, such as a plain start, passes all three
        /// as false.
        /// </summary>
        private void NoMigrationProcessDatabaseExistsHandler(PoweredBy.Web.Models.Progress.StartMigrationParameters parameters)
        {
            this.configurationPreprocessor.PrepareMigrationProcessWebVersion(configControllerDependencies.CommonDependencies.UserContext, parameters.ConfigurationId, parameters.Mode == PoweredBy.Web.Enums.StartMode.CheckUsersOnly, parameters.Mode == PoweredBy.Web.Enums.StartMode.RestartFailedUsers, parameters.Mode == Enums.StartMode.RestartFailedItems);

            // The Start request is sent only after preparation has returned; its result is not
            // used here.
            this.ServiceCaller.SendMessageAsync(() => this.MigrationService.Start(new StartMigrationRequest { MigrationId = parameters.ConfigurationId.ToString() }));

            // The caches are cleared after the start request so that readings from the previous
            // run are not served for the new one.
            this.removeStartProgressCache(parameters);

            Logger.Debug("Start migration for {0} migration {1}", GetCustomerId(), parameters.ConfigurationId);
        }

        /// <summary>
        /// Thin wrapper that asks the migration service for the state of the process whose id is
        /// the given string.
        /// </summary>
        private MigrationProcessState getMigrationProcessState(string migrationId)
        {
            return this.ServiceCaller.SendMessageAsync(() => this.MigrationService.GetMigrationProcessState(migrationId));
        }

        private StatisticsViewModel collectStatisticsViewModel(Guid configurationId, int archiveId, MigrationListQuery query)
        {
            // An archiveId of -1 means the live or latest run. Any other value selects a stored
            // archive. The live getter is called for -1 and the archive getter otherwise.
            StatisticsViewModel model = archiveId == -1
                ? this.GetStatisticsViewModelAsync(configurationId, archiveId, query)
                : this.GetArchiveStatisticsViewModelAsync(configurationId, archiveId, query);

            // Guarantees a Summary object, because MapSummaryStatisticAsync and
            // MigrationCompleteSummary below both write into or read from it.
            if (model.TotalMigrationData.TotalStatistics.Summary == null)
            {
                model.TotalMigrationData.TotalStatistics.Summary = new SummaryStatistic();
            }

            if (archiveId == -1)
            {
                // Only the live view is filled from generateSummaryInformation; an archive keeps
                // the summary that was loaded with it.
                this.MapSummaryStatisticAsync(configurationId, model.TotalMigrationData.TotalStatistics.Summary);
            }

            prepareVisibilityForOperationButtons(model);

            // Runs after the visibility step on purpose, so an archive always ends with both Start
            // and Cancel disabled whatever state it recorded.
            if (archiveId != -1)
            {
                model.TotalMigrationData.StartEnable = false;
                model.TotalMigrationData.CancelEnable = false;
            }

            if (model.TotalMigrationData != null)
            {
                ArchiveEntry archiveEntry = null;

                if (model.TotalMigrationData.TotalStatistics != null && model.TotalMigrationData.TotalStatistics.Summary != null)
                {
                    // An archive is looked up only for the finished states Error, Completed and
                    // Aborted; otherwise archiveEntry stays null and ArchiveId is not set.
                    if (model.TotalMigrationData.MigrationProcessState == MigrationProcessState.Error ||
                        model.TotalMigrationData.MigrationProcessState == MigrationProcessState.Completed ||
                        model.TotalMigrationData.MigrationProcessState == MigrationProcessState.Aborted)
                    {
                        if (archiveId == -1)
                        {
                            // The live view links to the newest archive of the configuration,
                            // while an archive view loads the one it was asked for.
                            archiveEntry = this.dataAccessDependencies.ArchiveStatisticMigrationRepository.GetLatestArchive(configurationId);
                        }
                        else
                        {
                            archiveEntry = this.dataAccessDependencies.ArchiveStatisticMigrationRepository.GetArchive(configurationId, archiveId);
                        }

                        if (archiveEntry != null)
                        {
                            model.TotalMigrationData.ArchiveId = archiveEntry.Id;
                        }
                    }
                }

                // archiveEntry may be null here, in which case the summary has no download link
                // and no volume-cap block.
                model.TotalMigrationData.MigrationCompleteSummary = this.MigrationCompleteSummary(model.TotalMigrationData, configurationId, archiveEntry);

                // While a start is in progress the active parallel-stats state is loaded, for live
                // and archive views alike; a finished live view instead checks whether cleanup
                // contacts can be offered, and a finished archive view does neither.
                bool cleanupContacts = isStartMigrationInProcess(model.TotalMigrationData.MigrationProcessState);
                if (!cleanupContacts && archiveId == -1)
                {
                    model.TotalMigrationData.MigrationCompleteSummary.CleanupContactsAvailable = IsShowCleanupContactsAvaiable(configurationId);
                }
                else if (cleanupContacts)
                {
                    model.ActiveParallelStatsState = statisticMigrationRepository.GetParallelStatsState(configurationId.ToString());
                }
            }

            return model;
        }

        /// <summary>
        /// Null-safe entry point that passes the model's TotalMigrationData to the overload below.
        /// </summary>
        private static void prepareVisibilityForOperationButtons(StatisticsViewModel statisticsViewModel)
        {
            if (statisticsViewModel != null && statisticsViewModel.TotalMigrationData != null)
            {
                prepareVisibilityForOperationButtons(statisticsViewModel.TotalMigrationData);
            }
        }

        /// <summary>
        /// Sets the Start and Cancel flags from the process state; states not listed, such as
        /// Stopping, leave both flags as they were.
        /// </summary>
        private static void prepareVisibilityForOperationButtons(TotalMigrationDataModel totalMigrationData)
        {
            if (totalMigrationData != null)
            {
                switch (totalMigrationData.MigrationProcessState)
                {
                    case MigrationProcessState.None:
                        totalMigrationData.StartEnable = true;
                        totalMigrationData.CancelEnable = false;
                        break;
                    // Finished states allow a new start and offer no cancel, the same as a
                    // configuration that never ran.
                    case MigrationProcessState.Completed:
                    case MigrationProcessState.Aborted:
                    case MigrationProcessState.Error:
                        totalMigrationData.StartEnable = true;
                        totalMigrationData.CancelEnable = false;
                        break;
                    // Active states disable Start and allow Cancel, matching the states for which
                    // StopMigration sends a Stop command.
                    case MigrationProcessState.Running:
                    case MigrationProcessState.Pending:
                    case MigrationProcessState.Paused:
                        totalMigrationData.StartEnable = false;
                        totalMigrationData.CancelEnable = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The key format comes from StringResolver and takes the configuration id, so each
        /// configuration has its own cached summary.
        /// </summary>
        private string getCacheKeyForMigrationSummary(Guid configurationid)
        {
            return string.Format(StringResolver.ResolveString(-755343215), configurationid);
        }

        /// <summary>
        /// Returns the cached summary when a process exists and a cached entry is found; otherwise
        /// builds it from the configuration and project repositories and the platform converters.
        /// </summary>
        private SummaryTotalInfo generateSummaryInformation(Guid configurationId)
        {
            var summaryTotalInfoKey = getCacheKeyForMigrationSummary(configurationId);

            var migrationProgressState = getMigrationProcessState(configurationId.ToString());

            SummaryTotalInfo totalInfo = null;

            // With state None the cache is neither read here nor written below, so a configuration
            // with no process is rebuilt on every call.
            if (migrationProgressState != MigrationProcessState.None)
            {
                totalInfo = this.cacheProvider.Get<SummaryTotalInfo>(summaryTotalInfoKey);
            }

            if (totalInfo == null)
            {
                totalInfo = new SummaryTotalInfo();
                DataAccess.Models.ConfigurationEntry config = dataAccessDependencies.ConfigurationRepository.GetById(configurationId);

                // The project is found through the configuration's ProjectId; an unknown
                // configuration id makes config null and throws here.
                DataAccess.Models.ProjectEntry project = this.dataAccessDependencies.ProjectRepository.GetById(config.ProjectId);

                totalInfo.ProjectConfigurationName = config.Name;
                totalInfo.ProjectDomain = project.Domain;

                DataAccess.Models.MigrationProcessInternalEntry migrationProcess = this.dataAccessDependencies.MigrationProcessInternalRepository.Get(configurationId.ToString());
                Configuration configuration;

                // When a process record exists, the configuration comes from that record's
                // migration data after TransformOut; otherwise it is taken from the saved
                // configuration entry.
                if (migrationProcess != null)
                {
                    StartMigrationData migData = ConfigurationPreprocessor.TransformOut(migrationProcess.MigrationData, configurationId.ToString());
                    configuration = ConfigurationUtils.DeserializeConfiguration(migData.SerializedConfigurationData, configurationId, true);
                }
                else
                {
                    configuration = ConfigurationUtils.DeserializeConfiguration(config.Configuration, configurationId, true);
                }

                var migrationSourse = Domain.Platforms.PlatformsConverter.GetSourceMigrationPlatformInfo(configuration.MigrationPlatform);
                var migrationImport = Domain.Platforms.PlatformsConverter.GetDestinationMigrationPlatformInfo(configuration.MigrationPlatformImport);
                totalInfo.SourcePlatform = migrationSourse.Name;
                // Platform images become application-relative URLs under
                // ~/Content/icons/migration/ via Url.Content, so this needs the controller's
                // request context.
                totalInfo.SourcePlatformImage = base.Url.Content(string.Format("~/Content/icons/migration/{0}", migrationSourse.PlatformImage));
                totalInfo.DestinationPlatform = migrationImport.Name;
                totalInfo.DestinationPlatformImage = base.Url.Content(string.Format("~/Content/icons/migration/{0}", migrationImport.PlatformImage));
                // TotalItems is the number of user configurations in the configuration, not a
                // count taken from statistics.
                totalInfo.TotalItems = configuration.UserConfigurations.Count;

                if (migrationProgressState != MigrationProcessState.None)
                {
                    // The entry expires two hours after the current local time;
                    // removeStartProgressCache drops it earlier when a new start happens.
                    this.cacheProvider.Add(summaryTotalInfoKey, totalInfo, DateTime.Now.AddHours(2));
                }
            }

            return totalInfo;
        }

        /// <summary>
        /// Fills the given summary in place; a StartTime of DateTime.MinValue means no start, and
        /// StartMigrationTime is then left as it was.
        /// </summary>
        private void MapSummaryStatisticAsync(Guid configurationId, SummaryStatistic summary)
        {
            if (summary.StartTime != DateTime.MinValue)
            {
                // The pattern gives the full weekday, full month name, day, four-digit year, two
                // spaces, then hour and minutes on a 12-hour clock with AM or PM.
                summary.StartMigrationTime = summary.StartTime.ToString(@"dddd, MMMM d, yyyy  h:mm tt");
            }

            // Everything after this line is copied from the possibly cached summary information.
            var totalInfo = this.generateSummaryInformation(configurationId);

            summary.ProjectConfigurationName = totalInfo.ProjectConfigurationName;
            summary.ProjectDomain = totalInfo.ProjectDomain;

            summary.SourcePlatformImage = totalInfo.SourcePlatformImage;
            summary.SourcePlatform = totalInfo.SourcePlatform;
            summary.DestinationPlatformImage = totalInfo.DestinationPlatformImage;
            summary.DestinationPlatform = totalInfo.DestinationPlatform;
            summary.TotalItems = totalInfo.TotalItems;
        }

        public TotalMigrationDataModel GetTotalMigrationDataModel(Guid configurationId, MigrationStateInfo migrationStateInfo)
        {
            // A database is requested only when the process has never run (state None), has no
            // completed time, and no database with the configuration's id exists yet.
            if (migrationStateInfo.State == MigrationProcessState.None && migrationStateInfo.CompletedTime == DateTime.MinValue
                && !this.Dependencies.ConnectionFactory.IsDatabaseExists(configurationId.ToString()))
            {
                Logger.Warn("Provisioning data base for migration configurationId_=_{0}", configurationId);
                this.ServiceCaller.SendMessage(() => this.MigrationService.CreateDatabase(configurationId.ToString(), this.Dependencies.UserInfoProvider.CurrentUser.CustomerId.ToString(), false));
            }
            // Statistics are read, mapped to TotalStatisticEntry, and t is used twice: as the
            // source of TotalStatisticsData and as the input to the totals computed by
            // prepareTotalStatisticEntry.
            var ts = this.Dependencies.TotalStatisticsFactory.GetReader(configurationId).Get();
            var t = Dependencies.Mapper.Map<TotalStatisticEntry>(ts);
            TotalMigrationDataModel model = new TotalMigrationDataModel()
            {
                ProcessState = MigrationSummaryUtil.MapMigrationProcessState(migrationStateInfo.State),
                MigrationProcessState = migrationStateInfo.State,
                ProcessHistory = this.GetProcessHistory(configurationId),
                TotalStatistics = Dependencies.Mapper.Map<TotalStatisticsData>(t)
            };

            // Report info is looked up only while the process is running; for other states
            // ReportInfo stays unset.
            if (migrationStateInfo.State == MigrationProcessState.Running)
            {
                model.ReportInfo = this.GetReportInfo(configurationId);
            }

            // Skips the work when mapping produced null; the null guard below then substitutes an
            // empty TotalStatisticsData without computed totals.
            this.prepareTotalStatisticEntry(model.TotalStatistics, t);

            // For showing average and current
            MigrationProcessHistoryEntry latestEntry = this.dataAccessDependencies.MigrationProcessRepository.GetLatestHistoryEntry(configurationId.ToString());

            #region Summary
            // Ensures the Summary assignment below has an object to write into.
            if (model.TotalStatistics == null)
            {
                model.TotalStatistics = new TotalStatisticsData();
            }

            TotalStatisticsData totalStatisticsModel = model.TotalStatistics;
            // Replaces any Summary produced by mapping. With no history entry every average and
            // current value is "0"; numbers use "0.##", so 3.14159 shows as "3.14" and 2 as "2";
            // CurrentUsers is shown only while a start is in progress; a missing CompletedTime
            // becomes DateTime.MinValue before the local-time conversion.
            totalStatisticsModel.Summary = new SummaryStatistic()
            {
                StartTime = migrationStateInfo.StartTime.ToLocalTime(),
                EndTime = migrationStateInfo.CompletedTime.GetValueOrDefault().ToLocalTime(),

                // Current
                CurrentUsers = latestEntry != null && isStartMigrationInProcess(migrationStateInfo.State) ? latestEntry.CurrentUsers.ToString() : "0",
                AverageExport = string.Format("{0}", latestEntry != null ? latestEntry.AverageExport.ToString("0.##") : "0"),
                AverageImport = string.Format("{0}", latestEntry != null ? latestEntry.AverageImport.ToString("0.##") : "0"),
                AverageThroughput = string.Format("{0}", StringUtil.GetFormattedBytes(latestEntry != null ? latestEntry.AverageThroughput : 0L)),
                AverageThroughputRate = latestEntry != null ? latestEntry.AverageThroughput : 0L,
                CurrentExport = string.Format("{0}", latestEntry != null ? latestEntry.CurrentExport.ToString("0.##") : "0"),
                CurrentImport = string.Format("{0}", latestEntry != null ? latestEntry.CurrentImport.ToString("0.##") : "0"),
                CurrentThroughput = string.Format("{0}", StringUtil.GetFormattedBytes(latestEntry != null ? latestEntry.CurrentThroughput : 0L)),
                RunningTime = MigrationSummaryUtil.BuildRunningTime(migrationStateInfo.StartTime, migrationStateInfo.CompletedTime)
            };
            #endregion

            return model;
        }

        /// <summary>
        /// Returns null when no total report exists; otherwise describes the stored report as
        /// completed, with its item id, configuration id and generation time.
        /// </summary>
        private GenerateReportCompletedInfo GetReportInfo(Guid configurationId)
        {
            GenerateReportCompletedInfo reportInfo = null;

            ConfigurationReportBaseEntry configurationReportEntry = dataAccessDependencies.ConfigurationReportRepository.GetTotalReportInfo(configurationId);

            if (configurationReportEntry != null)
            {
                reportInfo = new GenerateReportCompletedInfo()
                {
                    MigrationItemId = configurationReportEntry.MigrationItemId,
                    ConfigurationId = configurationReportEntry.ConfigurationId,
                    GeneratedOn = configurationReportEntry.GeneratedOn,
                    GenerateReportState = GenerateReportState.Completed
                };
            }

            return reportInfo;
        }

        /// <summary>
        /// Fetches the basic state info for a configuration from the migration service, in the same
        /// way as getMigrationProcessState.
        /// </summary>
        private MelveVia.Grpc.Common.Models.MigrationStateInfo getMigrationStateInfo(Guid configurationId)
        {
            return this.ServiceCaller.SendMessageAsync(() => this.MigrationService.GetMigrationProcessStateInfo(configurationId.ToString()));
        }

        /// <summary>
        /// Same as getMigrationStateInfo but fetches the extended info, which also carries the
        /// volume-cap state read by GetCompletedStateMigrationVolumeCapModel.
        /// </summary>
        private MelveVia.Grpc.Common.Models.MigrationStateInfoExtended getMigrationStateInfoExtended(Guid configurationId)
        {
            return this.ServiceCaller.SendMessageAsync(() => this.MigrationService.GetMigrationProcessStateInfoExtended(configurationId.ToString()));
        }

        /// <summary>
        /// Stopping counts as in progress here, unlike in StopMigration and the button rules, where
        /// Stopping is not treated as active.
        /// </summary>
        private bool isStartMigrationInProcess(MelveVia.Grpc.Common.Models.Enums.MigrationProcessState state)
        {
            return state == MelveVia.Grpc.Common.Models.Enums.MigrationProcessState.Pending
                || state == MelveVia.Grpc.Common.Models.Enums.MigrationProcessState.Running
                || state == MelveVia.Grpc.Common.Models.Enums.MigrationProcessState.Paused
                || state == MelveVia.Grpc.Common.Models.Enums.MigrationProcessState.Stopping;
        }

        /// <summary>
        /// Fills totals and percentages on the model from the mapped entry; a null model is
        /// skipped.
        /// </summary>
        private void prepareTotalStatisticEntry(TotalStatisticsData totalStatisticsModel, TotalStatisticEntry totalStatisticEntry)
        {
            if (totalStatisticsModel != null)
            {
                totalStatisticsModel.TotalExportSuccess = TotalStatisticEntry.CalculateTotalExportSuccess(totalStatisticEntry);
                totalStatisticsModel.TotalExportFailure = TotalStatisticEntry.CalculateTotalExportFailure(totalStatisticEntry);
                totalStatisticsModel.TotalImportSuccess = TotalStatisticEntry.CalculateTotalImportSuccess(totalStatisticEntry);
                totalStatisticsModel.TotalImportFailure = TotalStatisticEntry.CalculateTotalImportFailure(totalStatisticEntry);
                // Each percentage takes success plus failure as the whole, so 90 imported and 10
                // failed gives the ratio of 90 to 100 for success and 10 to 100 for failure;
                // export percentages follow the same rule with export totals.
                totalStatisticsModel.ImportSuccessPercentage = MigrationSummaryUtil.CalculatePecentageMigration(totalStatisticsModel.TotalImportSuccess + totalStatisticsModel.TotalImportFailure, totalStatisticsModel.TotalImportSuccess);
                totalStatisticsModel.ImportFailurePercentage = MigrationSummaryUtil.CalculatePecentageMigration(totalStatisticsModel.TotalImportSuccess + totalStatisticsModel.TotalImportFailure, totalStatisticsModel.TotalImportFailure);
                totalStatisticsModel.ExportSuccessPercentage = MigrationSummaryUtil.CalculatePecentageMigration(totalStatisticsModel.TotalExportSuccess + totalStatisticsModel.TotalExportFailure, totalStatisticsModel.TotalExportSuccess);
                totalStatisticsModel.ExportFailurePercentage = MigrationSummaryUtil.CalculatePecentageMigration(totalStatisticsModel.TotalExportSuccess + totalStatisticsModel.TotalExportFailure, totalStatisticsModel.TotalExportFailure);
                // Formats the SizeExported and SizeImported byte counts that mapping already put
                // on the model.
                totalStatisticsModel.SizeExportedFormatted = StringUtil.GetFormattedBytes(totalStatisticsModel.SizeExported);
                totalStatisticsModel.SizeImportedFormatted = StringUtil.GetFormattedBytes(totalStatisticsModel.SizeImported);
            }
        }

        /// <summary>
        /// Gives keys such as DB_{configurationId}_{archiveId}_LogProgress, so each archive of a
        /// configuration has its own entry.
        /// </summary>
        private string getCacheKeyForDbLogProgress(ProgressParameters parameters)
        {
            return string.Format("DB_{0}_{1}_LogProgress", parameters.ConfigurationId, parameters.ArchiveId);
        }

        /// <summary>
        /// Same layout as the database key with a Worker_ prefix; both are removed together in
        /// removeStartProgressCache.
        /// </summary>
        private string getCacheKeyForWorkerLogProgress(ProgressParameters parameters)
        {
            return string.Format("Worker_{0}_{1}_LogProgress", parameters.ConfigurationId, parameters.ArchiveId);
        }

        /// <summary>
        /// Loads the process history, maps it to chart items, pads short histories with
        /// placeholders, and sets chart maxima with headroom.
        /// </summary>
        private MigrationProcessHistoryModel GetProcessHistory(Guid configurationId)
        {
            List<MigrationProcessHistoryEntry> entries = this.dataAccessDependencies.MigrationProcessRepository.GetMigrationProcessHistory(configurationId.ToString()).ToList();
            List<MigrationProcessHistoryItemModel> mapped = this.Dependencies.Mapper.Map<List<MigrationProcessHistoryItemModel>>(entries);

            // Placeholders with Id -1 go to the front until the list holds 21 items, so 5 entries
            // gain 16 and 19 gain 2, while 20 or more are left as is; real entries stay at the
            // end.
            if (mapped.Count < 20)
            {
                while (mapped.Count <= 20)
                {
                    mapped.Insert(0, new MigrationProcessHistoryItemModel() { Id = -1 });
                }
            }

            // Each maximum is the peak current value times 1.3, rounded to two places, so a peak
            // of 10 gives 13; the throughput maximum is then converted to long.
            var viewModel = new MigrationProcessHistoryModel()
            {
                Items = mapped,
                AverageExportMax = mapped.Count > 0 ? Math.Round(mapped.Max(ex => ex.CurrentExport) * 1.3, 2) : 1,
                AverageImportMax = mapped.Count > 0 ? Math.Round(mapped.Max(id => id.CurrentImport) * 1.3, 2) : 1,
                AverageThroughputMax = mapped.Count > 0 ? (long)Math.Round((double)mapped.Max(@if => @if.CurrentThroughput) * 1.3, 2) : 1
            };

            // A peak of zero or less would give a zero axis, so each maximum is raised to 1.
            if (viewModel.AverageExportMax <= 0)
            {
                viewModel.AverageExportMax = 1;
            }

            if (viewModel.AverageImportMax <= 0)
            {
                viewModel.AverageImportMax = 1;
            }

            if (viewModel.AverageThroughputMax <= 0)
            {
                viewModel.AverageThroughputMax = 1;
            }

            return viewModel;
        }

        private ILocalizationProvider GetLocalizationProvider()
        {
            return configControllerDependencies.CommonDependencies.LocalizationProvider;
        }

        /// <summary>
        /// The migration service client comes from the shared controller dependencies on each read.
        /// </summary>
        private MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient MigrationService
        {
            get
            {
                return configControllerDependencies.MigrationService;
            }
        }
        /// <summary>
        /// Wraps calls to the migration service; SendMessageAsync returns a value, while
        /// SendCommand sends one without reading a result.
        /// </summary>
        private PoweredBy.Web.Utils.IServiceCaller ServiceCaller
        {
            get
            {
                return configControllerDependencies.ServiceCaller;
            }
        }

        private IUserInfoProvider GetUserInfoProvider()
        {
            return configControllerDependencies.CommonDependencies.UserInfoProvider;
        }

        /// <summary>
        /// Asks the migration service to build the total or per-item report and waits for it; any
        /// exception is logged and answered with the generic server error.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        public async Task<NotificationActionResult> GenerateReport([FromBody] [ConfigBinding(ColumnRole.Model)] GenerateReportModel parameters)
        {
            try
            {
                await MigrationService.GenerateReportProcessingMigration(parameters.ConfigurationId.ToString(), parameters.MigrationItemId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, StringResolver.ResolveString(-755345908));
                return CreateErrorResponse(this.ServerErrorTitleKey, this.ServerErrorMessageKey);
            }

            return CreateSuccessResponse();
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        public async Task<NotificationActionResult> GenerateFailureItemsReport([FromBody] [ConfigBinding(ColumnRole.Model)] GenerateReportModel parameters)
        {
            try
            {
                // Same flow as GenerateReport but requests the report of failed items.
                await MigrationService.GenerateFailureItemsReport(parameters.ConfigurationId.ToString(), parameters.MigrationItemId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to generate failure items report for Configuration Id: {0} and Migration Item Id: {1}");
                return CreateErrorResponse(this.ServerErrorTitleKey, this.ServerErrorMessageKey);
            }

            return CreateSuccessResponse();
        }

        /// <summary>
        /// Returns the stored report as a file attachment; any failure, including a missing report,
        /// gives status 500 with no content.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Configuration)]
        [Marker]
        public Task<HttpResponseMessage> DownloadReport([ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId, string migrationItemId = null, bool failureItemsReport = false)
        {
            var response = new HttpResponseMessage();
            try
            {
                ConfigurationReportEntry reportEntry;
                string reportName;
                // An empty item id selects a total report and a given id an individual one;
                // failureItemsReport then picks the failed-items variant, so four repository
                // lookups are possible.
                if (string.IsNullOrEmpty(migrationItemId))
                {
                    reportEntry = failureItemsReport
                        ? this.dataAccessDependencies.ConfigurationReportRepository.GetFailureItemsTotalReport(configurationId)
                        : this.dataAccessDependencies.ConfigurationReportRepository.GetTotalReport(configurationId);
                    // The file name is built from the configuration name returned by
                    // getProjectDomain and, for an individual report, the item id as well.
                    reportName = string.Format("Migrate-Pro_Report_{0}.xlsx", this.getProjectDomain(configurationId));
                }
                else
                {
                    reportEntry = failureItemsReport
                        ? this.dataAccessDependencies.ConfigurationReportRepository.GetFailureItemsIndividualReport(configurationId, migrationItemId)
                        : this.dataAccessDependencies.ConfigurationReportRepository.GetIndividualReport(configurationId, migrationItemId);
                    reportName = string.Format("Migrate-Report_{0}_for_user_{1}.xlsx", this.getProjectDomain(configurationId), migrationItemId);
                }

                if (reportEntry != null)
                {
                    // The stored bytes are sent as a generic binary stream with an attachment
                    // disposition, so browsers download the file under reportName instead of
                    // showing it.
                    response.Content = new StreamContent(new MemoryStream(reportEntry.ReportData));
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                    response.Content.Headers.ContentDisposition.FileName = reportName;
                    response.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    // Thrown only so that the catch below logs it and sets status 500.
                    throw new FileNotFoundException(string.Format("Report with configurationId = {0} and migration item id = {1} was not found", configurationId, migrationItemId));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            // All work is synchronous; the response is wrapped in a completed task to match the
            // return type.
            return Task.FromResult(response);
        }

        /// <summary>
        /// Looks up the cap for a given project; the domain may be empty and the license key null
        /// when the project has none, and both are passed on as they are, with LicenseType.None.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Project)]
        public NotificationActionResult<VolumeCapExceededModel> GetVolumeCapExceeded([ConfigBinding(ColumnRole.ProjectId)] Guid projectId)
        {
            try
            {
                string domain = GetDomainByProject(projectId);
                string licenseKey = this.dataAccessDependencies.ProjectRepository.GetLicense(projectId)?.LicenseKey;

                VolumeCapRequestParameters volumeCapRequestParameters = new VolumeCapRequestParameters(domain, licenseKey, LicenseType.None);
                return CreateSuccessResponse<VolumeCapExceededModel>(GetVolumeCapExceeded(volumeCapRequestParameters));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to get Volume Cap");
                return CreateErrorResponse<VolumeCapExceededModel>(this.ServerErrorTitleKey, this.ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Returns the domain of the destination connection of the project's first connection, or
        /// an empty string when the project has no connections or that connection is not found.
        /// </summary>
        private string GetDomainByProject(Guid projectId)
        {
            string domain = string.Empty;
            var projConnections = this.Dependencies.ProjectConnectionRepository.GetProjectConnectionsByProjectId(projectId);
            if (projConnections != null && projConnections.Any())
            {
                // Only the first project connection is used; a null destination id becomes 0
                // before the lookup.
                int destConnetionId = projConnections.FirstOrDefault().DestinationConnectionId ?? 0;
                var connectionEntry = this.Dependencies.PlatformConnectionRepository.GetById(destConnetionId);
                if (connectionEntry != null)
                {
                    domain = connectionEntry.Domain;
                }
            }
            return domain;
        }

        /// <summary>
        /// Same check for the current project, but answers with an empty model instead of calling
        /// the cap service when there is no usable project or domain.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.User)]
        public NotificationActionResult<VolumeCapExceededModel> GetVolumeCapExceeded()
        {
            try
            {
                Guid projectId = this.Dependencies.ConfigurationProvider.CurrentProjectId;

                // No current project returns an empty model, so IsOver is false and the response
                // still succeeds.
                if (projectId == Guid.Empty)
                {
                    return CreateSuccessResponse<VolumeCapExceededModel>(new VolumeCapExceededModel());
                }

                string domain = GetDomainByProject(projectId);

                // An empty domain, from a project with no resolvable destination connection, also
                // returns an empty model after an info log.
                if (string.IsNullOrEmpty(domain))
                {
                    Logger.Info("Invalid projectId {0}", projectId);
                    return CreateSuccessResponse<VolumeCapExceededModel>(new VolumeCapExceededModel());
                }

                string licenseKey = this.dataAccessDependencies.ProjectRepository.GetLicense(projectId)?.LicenseKey;

                VolumeCapRequestParameters volumeCapRequestParameters = new VolumeCapRequestParameters(domain, licenseKey, LicenseType.None);
                return CreateSuccessResponse<VolumeCapExceededModel>(GetVolumeCapExceeded(volumeCapRequestParameters));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to get Volume Cap");
                return CreateErrorResponse<VolumeCapExceededModel>(this.ServerErrorTitleKey, this.ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Asks the cap requester for the cap data; when Capped is false the model keeps its
        /// defaults, and otherwise IsOver is set when document bytes reach the cap, so 5 GB of 5 GB
        /// counts as over.
        /// </summary>
        private VolumeCapExceededModel GetVolumeCapExceeded(VolumeCapRequestParameters volumeCapRequestParameters)
        {
            VolumeCapResponse volumeCapResponse = this.volumeCapRequester.GetVolumeCapData(volumeCapRequestParameters);
            VolumeCapExceededModel viewModel = new VolumeCapExceededModel();

            if (volumeCapResponse.Capped)
            {
                (string subtitle, string message) = PoweredBy.Common.Models.VolumeCap.VolumeCapMessages.VolumeCapExceededMessage(StringUtil.GetFormattedBytes(volumeCapResponse.CapSize), StringUtil.GetFormattedBytes(volumeCapResponse.SizeDocuments));

                viewModel.IsOver = volumeCapResponse.SizeDocuments >= volumeCapResponse.CapSize;
                viewModel.SubTitle = subtitle;
                viewModel.Message = message;
            }

            return viewModel;
        }

        /// <summary>
        /// Offers cleanup contacts only when coexistence applies to the configuration, no
        /// coexistence is running for its export and import domain pair, and cleanup is reported as
        /// available.
        /// </summary>
        private bool IsShowCleanupContactsAvaiable(Guid configurationId)
        {
            bool show = false;

            // Uses the configuration with this application's database settings applied, the same
            // one prepared for a start.
            Configuration config = prepareConfigurationForStartMigration(configurationId);

            if (this.officeCoExistenceUtils.CoExistenceAvailable(config))
            {
                var coExistenceId = this.officeCoExistenceUtils.BuildCoExistenceId(config.ExportDomain, config.ImportDomain);
                show = !this.officeCoExistenceUtils.IsCoExistenceInProgress(coExistenceId) 
                    && this.officeCoExistenceUtils.IsCleanupContactsAvailable(coExistenceId, null);
            }

            return show;
        }

        /// <summary>
        /// Merges the source and destination connections into the migration configuration, saves
        /// it, merges the connection files, and then hands over to MakeStart for validation and the
        /// actual start.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Configuration)]
        [AuditAction("Audit_Starting_Migration_Action")]
        public NotificationActionResult<StatisticsViewModel> StartConnectionMigration([ConfigBinding(ColumnRole.Model)] PoweredBy.Web.Models.Progress.StartMigrationParameters parameters)
        {
            NotificationActionResult<StatisticsViewModel> response = null;

            try
            {
                var configuration = dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);
                // A missing configuration throws with the id and customer, and the catch below
                // turns that into the generic start error.
                if (configuration == null)
                {
                    throw new InvalidOperationException(string.Format("Configuration migration with id = {0} for customerId = {1} does not exist", parameters.ConfigurationId, configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId));
                }

                var project = this.dataAccessDependencies.ProjectRepository.GetById(configuration.ProjectId);

                var spRequest = MigrationRequestHelper.BuildImportMigrationItemsFromSourceRequest(Dependencies.UserContext, parameters.ConfigurationId, true);

                // Value on the nullable connection ids throws InvalidOperationException when
                // either connection is unset, which also ends in the generic start error.
                var migConfiguration = this.connectionConfigurationHelper.MergeConnectionsToConfiguration(configuration.SourceConnectionId.Value,
                    configuration.DestinationConnectionId.Value, spRequest.CustomerId, parameters.ConfigurationId);
                // The merged configuration is saved and the provider cache refreshed before the
                // files are merged and the start begins, so later reads of the configuration by id
                // see the merged version.
                updateConfiguration(configuration, migConfiguration);
                this.connectionConfigurationHelper.MergeConnectionFiles(configuration.SourceConnectionId.Value,
                    configuration.DestinationConnectionId.Value, parameters.ConfigurationId);
                response = MakeStart(parameters, configuration, project, migConfiguration);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse<StatisticsViewModel>("Audit_Starting_MigrationError", "Audit_UnexpectedErrorOnServer");
            }

            return response;
        }

        /// <summary>
        /// Runs the start guards in order; each one that fails returns at once, and only when all
        /// pass does NoMigrationProcessDatabaseExistsHandler start the process.
        /// </summary>
        private NotificationActionResult<StatisticsViewModel> MakeStart(PoweredBy.Web.Models.Progress.StartMigrationParameters parameters,
            PoweredBy.DataAccess.Models.ConfigurationEntry configuration, DataAccess.Models.ProjectEntry project,
            mireza.Migration.Core.Configuration configuration0)
        {
            StatisticsViewModel viewModel = new StatisticsViewModel();
            List<ConfigurationError> warnings;

            try
            {
                // An archived project cannot start; the warning names the configuration and the
                // project domain.
                if (project.IsArchived)
                {
                    var notification = this.PublishUserWarningNotification(NotificationMessage.Create(StringResolver.ResolveString(-755342573), null),
                        NotificationMessage.Create(StringResolver.ResolveString(-755342439), parameters.ConfigurationId, project.Domain));
                    return CreateErrorResponse<StatisticsViewModel>(notification);
                }

                // A configuration with a scheduling entry is refused, whatever the schedule says.
                if (this.dataAccessDependencies.MigrationSchedulingRepository.Get(parameters.ConfigurationId) != null)
                {
                    return CreateErrorResponse<StatisticsViewModel>(Localizer.Get(StringResolver.ResolveString(-755342290)), Localizer.Get(StringResolver.ResolveString(-755342329)));
                }

                var configurationId = parameters.ConfigurationId.ToString();
                var state = this.getMigrationProcessState(configurationId);
                // Any active state, Stopping included, refuses a new start.
                switch (state)
                {
                    case MigrationProcessState.Running:
                    case MigrationProcessState.Paused:
                    case MigrationProcessState.Pending:
                    case MigrationProcessState.Stopping:
                        return CreateErrorResponse<StatisticsViewModel>("Audit_Restart_Nonresumable_Migration_Error", "Audit_Restart_Nonresumable_Migration_Description");
                }

                ValidateConfiguration vldConfiguration = new ValidateConfiguration(configControllerDependencies, this._userManager);

                // Value is read straight away, so a license lookup that yields no value throws and
                // ends in the generic start error.
                PoweredBy.Domain.License.LicenseInfo licenseInfo = configControllerDependencies.CommonDependencies.LicenseManager
                    .GetLicenseInfo(project.Id).Value;

                // License problems are reported on their own before the full validation, using the
                // message of the first error found.
                var validationError = vldConfiguration.ValidateLicense(configuration0, licenseInfo);
                if (validationError != null)
                {
                    return CreateErrorResponse<StatisticsViewModel>("Audit_Restart_MigrationError", validationError.Message);
                }

                // Validation fills the errors and warnings lists; warnings is read after the try,
                // where mode notes are added to it.
                if (!vldConfiguration.Validate(parameters.ConfigurationId, configuration0, this, licenseInfo,
                    out List<ConfigurationError> errors, out warnings, true))
                {
                    // All error messages are joined into one text with a separator from
                    // StringResolver.
                    string errorMessage = string.Join(StringResolver.ResolveString(-755347782), errors.Select(e => e.Message));
                    Logger.Debug("configuration is not valid. For configurationId=_{0}", errorMessage);
                    return CreateErrorResponse<StatisticsViewModel>("$Configuration_ValidateError", errorMessage);
                }

                // The cap is checked only when some item has a drive option selected and the
                // source platform value is not 999.
                if (this.dataAccessDependencies.MigrationItemRepository.AnyItemsHasSelectedDriveOption(parameters.ConfigurationId) && (int)configuration0.MigrationPlatform != 999)
                {
                    try
                    {
                        Logger.Debug(StringResolver.ResolveString(-755341908));
                        // Platform names come from the export and import maps, keyed by the
                        // configuration's platform values.
                        string exportPlatform = PlatformDataConstants.ExportPlatformMap[configuration0.MigrationPlatform];
                        string importPlatform = PlatformDataConstants.ImportPlatformMap[configuration0.MigrationPlatformImport];
                        // Uses the license type of the first licensed platform pair that matches
                        // both names, or the default LicenseType when none matches or the list is
                        // null.
                        LicenseType licenseType = licenseInfo.DomainLicense.Platforms?
                            .FirstOrDefault(p => p.Source == exportPlatform && p.Destination == importPlatform)?.LicenseType ?? default(LicenseType);

                        VolumeCapRequestParameters volumeCapRequestParameters = new VolumeCapRequestParameters(configuration0.ImportDomain, licenseInfo.Key, licenseType)
                        {
                            ExportPlatform = exportPlatform,
                            ImportPlatform = importPlatform
                        };

                        VolumeCapExceededModel volumeCap = GetVolumeCapExceeded(volumeCapRequestParameters);
                        // An exceeded cap returns a success response carrying VolumeCap and no
                        // start, so the client must inspect VolumeCap to see that nothing started.
                        if (volumeCap.IsOver)
                        {
                            Logger.Warn(StringResolver.ResolveString(-755341933));
                            viewModel.VolumeCap = volumeCap;
                            return CreateSuccessResponse(viewModel);
                        }
                    }
                    catch (VolumeCapRequestException ex)
                    {
                        Logger.Error(ex, StringResolver.ResolveString(-755341733), project.Domain);
                        // The cap requester's error type decides the message: a communication
                        // error gets one text and every other error type another.
                        string message = ex.ErrorType == VolumeCapRequestError.CommunicationError
                            ? StringResolver.ResolveString(-755341674)
                            : StringResolver.ResolveString(-755341574);
                        return CreateErrorResponse<StatisticsViewModel>(StringResolver.ResolveString(-755341518), message);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, StringResolver.ResolveString(-755341733), project.Domain);
                        return CreateErrorResponse<StatisticsViewModel>(this.ServerErrorTitleKey, this.ServerErrorMessageKey);
                    }
                }

                // Restarting failed users needs at least one failed user; a count of zero refuses
                // the start.
                if (parameters.Mode == PoweredBy.Web.Enums.StartMode.RestartFailedUsers)
                {
                    if (this.dataAccessDependencies.StatisticMigrationRepository.GetFailedUsersCount(configurationId) == 0)
                    {
                        return CreateErrorResponse<StatisticsViewModel>("Audit_RetryFailedUsersMode_No_Warning", "Audit_RetryFailedUsersMode_No_Warning_Description");
                    }
                }
                else if (parameters.Mode == PoweredBy.Web.Enums.StartMode.RestartFailedItems && !configuration0.ForceFailedItemsIfAny
                    && this.dataAccessDependencies.StatisticMigrationRepository.GetTotalSupportedFailedItemsCount(configurationId) == 0)
                {
                    // Restarting failed items needs at least one supported failed item unless
                    // ForceFailedItemsIfAny is set, which skips the count check.
                    return CreateErrorResponse<StatisticsViewModel>("Audit_RetryFailedItemsMode_No_Warning", "Audit_RetryFailedItemsMode_No_Warning_Description");
                }
                // A coexistence already running for the same export and import domain pair blocks
                // the start.
                if (this.officeCoExistenceUtils.CoExistenceAvailable(configuration0))
                {
                    var coExistenceId = this.officeCoExistenceUtils.BuildCoExistenceId(configuration0.ExportDomain, configuration0.ImportDomain);
                    if (this.officeCoExistenceUtils.IsCoExistenceInProgress(coExistenceId))
                    {
                        return CreateErrorResponse<StatisticsViewModel>("CoExistenceAlreadyStarted_Title", "CoExistenceAlreadyStarted_Message");
                    }
                }

                // This is the only call in the method that starts anything; every guard above
                // returns before reaching it.
                this.NoMigrationProcessDatabaseExistsHandler(parameters);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_MigrationProcess_Error", ex);
                return CreateErrorResponse<StatisticsViewModel>("Audit_Starting_MigrationError", "Audit_UnexpectedErrorOnServer");
            }

            // A note is placed first in the warnings for check-users-only and normal start modes;
            // restart modes add nothing.
            switch (parameters.Mode)
            {
                case PoweredBy.Web.Enums.StartMode.CheckUsersOnly:
                    warnings.Insert(0, new ConfigurationError()
                    {
                        Message = GetLocalizationProvider().Get(StringResolver.ResolveString(-755341169)),
                        Section = ConfigurationErrorSection.GeneralSettings
                    });
                    break;
                case PoweredBy.Web.Enums.StartMode.StartMigration:
                    warnings.Insert(0, new ConfigurationError()
                    {
                        Message = GetLocalizationProvider().Get(StringResolver.ResolveString(-755340933)),
                        Section = ConfigurationErrorSection.GeneralSettings
                    });
                    break;
            }

            // The returned view shows the new run as Pending with Cancel enabled and Start
            // disabled, so the page does not have to wait for the service's first state report.
            viewModel.TotalMigrationData = new TotalMigrationDataModel()
            {
                MigrationProcessState = MigrationProcessState.Pending,
                CancelEnable = true,
                StartEnable = false,
                TotalStatistics = new TotalStatisticsData()
                {
                    Summary = new SummaryStatistic()
                },
                ProcessState = "Master.MigrationState.Pending"
            };

            // Fills the empty summary from the summary information; the start above cleared its
            // cache, so this rebuilds it for the new process.
            this.MapSummaryStatisticAsync(parameters.ConfigurationId, viewModel.TotalMigrationData.TotalStatistics.Summary);

            return CreateSuccessResponse(viewModel);
        }

        /// <summary>
        /// Writes the configuration's name into the migration configuration, serializes it into the
        /// entry, saves it under the current user's id, and then forces the configuration provider
        /// to reload it.
        /// </summary>
        private void updateConfiguration(DataAccess.Models.ConfigurationEntry configurationEntry,
            mireza.Migration.Core.Configuration migrationConfig)
        {
            migrationConfig.ConfigurationName = configurationEntry.Name;
            configurationEntry.Configuration =
                ConfigurationUtils.SerializeConfiguration(migrationConfig, configurationEntry.Id);
            this.dataAccessDependencies.ConfigurationRepository.Update(
                configurationEntry, Dependencies.UserInfoProvider.CurrentUser.UserId);
            // The forced refresh must come after the save; doing it earlier would cache the old
            // serialized configuration.
            this.Dependencies.ConfigurationProvider.GetConfiguration(configurationEntry.Id,
                forceCacheRefresh: true);
        }

        /// <summary>
        /// A cap is active only when a non-null state is Capped and is either a trial or in one of
        /// the approaching, soft-limit or hard-limit statuses; a capped non-trial in any other
        /// status counts as inactive.
        /// </summary>
        internal static bool IsVolumeCapActive(MelveVia.Grpc.Common.Models.VolumeCapState volumeCapState)
        {
            bool capped = false;

            if (volumeCapState != null && volumeCapState.Capped)
            {
                capped = volumeCapState.Trial || volumeCapState.Status == MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.ApproachingSoftLimit || volumeCapState.Status == MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.SoftLimitReached || volumeCapState.Status == MelveVia.Grpc.Common.Models.Enums.VolumeCapStatus.HardLimitReached;
            }

            return capped;
        }

        /// <summary>
        /// Maps a stored parallel-stats archive entry to its view data through the shared mapper.
        /// </summary>
        private ParallelStatisticsData GetParallelStatisticsData(DataAccess.Models.ParallelStatsArchiveEntry e)
        {
            return this.Dependencies.Mapper.Map<ParallelStatisticsData>(e);
        }
    }
}
