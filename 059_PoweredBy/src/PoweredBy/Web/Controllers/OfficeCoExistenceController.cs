/*
 * Exposes HTTP endpoints that report the co-existence process for the current configuration and
 * that start it, stop it or run contact cleanup through the primary migration service over gRPC.
 * Every action derives the same co-existence id from the configured export and import domains.
 * That shared key ties together the repository entry, the commands sent to the service and the
 * status query. Start creates the repository entry before sending its command, while contact
 * cleanup only updates the entry's status, so cleanup works on the row an earlier Start created.
 * Once the id is known, failures mark the entry Failed and are returned as user notifications
 * instead of being rethrown.
 */
using System;
using System.Linq;
using System.Web.Http;
using NLog;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.MigrationInterface;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.OfficeCoExistence;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller, and each action also declares its own access
    /// level through AuthorizeAction.
    /// </summary>
    [Authorize]
    public class OfficeCoExistenceController : BaseApiController
    {
        #region private readonly
        private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
        private readonly IServiceCaller _serviceCaller;
        /// <summary>
        /// This client is only ever called inside lambdas passed to _serviceCaller, which runs the
        /// call and reports communication failures as ServiceCommunicationException.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _migrationServiceClient;

        private readonly IOfficeCoExistenceRepository _officeCoExistenceRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMigrationItemRepository _migrationItemRepository;
        #endregion

        /// <summary>
        /// This logger is static and shared by all controller instances, and it writes under the
        /// co-existence logger name.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(PowerByLogMessages.LoggerNames.OfficeCoExistence);

        public OfficeCoExistenceController(ICommonWebDependencies dependencies, 
            IConfigurationRepository configurationRepository, 
            IOfficeCoExistenceUtils officeCoExistenceUtils,
            IGrpcClientsFactory grpcClientsFactory,
            IServiceCaller serviceCaller,
            IOfficeCoExistenceRepository officeCoExistenceRepository, IMigrationItemRepository migrationItemRepository) 
                : base(dependencies)
        {
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
            // The factory is used here rather than stored, so it is checked by hand before the
            // client is built; without this check a null factory would fail with a
            // NullReferenceException instead of an argument error.
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }
            // The client is built once per controller instance, with false passed to the factory.
            _migrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            _officeCoExistenceRepository = officeCoExistenceRepository ?? throw new ArgumentNullException(nameof(officeCoExistenceRepository));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        }
        
        /// <summary>
        /// Return the office co-existence process status
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Read)]
        public IHttpActionResult GetState()
        {
            // Any failure while reading the status is logged and returned as a bare 500. When no
            // entry exists for the current domain pair, the helper returns null and Ok sends a
            // null body.
            try
            {
                // This reads the repository only and never contacts the migration service.
                var status = GetCoExistenceStatus();

                return Ok(status);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceGetState);
                return InternalServerError();
            }
        }

        /// <summary>
        /// Start the office co-existence process
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Read)]
        public NotificationActionResult Start()
        {
            // The id is declared outside the try so the catch blocks can tell whether the entry
            // may already exist. It stays empty until BuildCoExistenceId runs, so the checks that
            // fail earlier never write a Failed status.
            var coExistenceId = string.Empty;
            try
            {
                // 1. create the co-existence id and save the entry in the table
                var configuration = _dependencies.ConfigurationProvider.Configuration;
                // The configuration check comes first, so an incomplete setup returns a warning
                // without calling the service or touching the repository.
                if (!_officeCoExistenceUtils.CoExistenceAvailable(configuration))
                {
                    var warningNotification = PublishUserWarningNotification(
                        NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceStartProcessFailed), 
                        NotificationMessage.Create(CommonMessageKeys.MessageMissingConfigurationParams));
                    return CreateErrorResponse(warningNotification);
                }

                var projectName = _dependencies.ConfigurationProvider.CurrentConfigurationId;
                // The gRPC task is blocked on with .Result, and the configuration id is sent in
                // string form. A failing call surfaces here as an exception, which the catch
                // blocks below handle.
                var state = _serviceCaller.SendMessage(() => _migrationServiceClient.GetMigrationProcessState(projectName.ToString()).Result);

                // Any of these four states means a migration is still using the project, so the
                // start is refused with a warning. Any other state lets the start go ahead.
                if (state == MigrationProcessState.Running || 
                    state == MigrationProcessState.Paused || 
                    state == MigrationProcessState.Snapshot || 
                    state == MigrationProcessState.Snapshotted)
                {
                    Logger.Debug(PowerByLogMessages.OfficeCoExistence.MigrationInProgress);
                    var warningNotification = PublishUserWarningNotification(
                        NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceMigrationInProgress),
                        NotificationMessage.Create(CommonMessageKeys.MessageOfficeUtilsMigrationFolder));
                    return CreateErrorResponse(warningNotification);
                }
                
                // The id depends only on the two domains, so every start for the same domain pair
                // produces the same id.
                coExistenceId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
                // The entry is written before the start command is sent. If the send fails, the
                // catch blocks below set this same entry to Failed.
                _officeCoExistenceRepository.Create(coExistenceId, configuration.ExportDomain, configuration.ImportDomain);

                // 2. start the office co-existence process
                var startMessage = new StartOfficeCoExistence
                {
                    CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId,
                    ProjectId = _dependencies.UserInfoProvider.ProjectId,
                    UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                    ConfigurationId = projectName,
                    Id = coExistenceId
                };
                // The command carries the id just stored, so the service and the repository refer
                // to the same entry.
                _serviceCaller.SendCommand(() => _migrationServiceClient.StartOfficeCoExistenceProcess(startMessage));
                var infoNotification = PublishCustomerInfoNotification(
                    NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceProcessStarted), 
                    NotificationMessage.Create(CommonMessageKeys.MessageOfficeCoExistenceProcessStarted, GetProjectName(projectName)));
                return CreateSuccessResponse(infoNotification);
            }
            catch (ServiceCommunicationException ex)
            {
                // A communication failure gets its own user-facing notification. The Failed status
                // is written only if the id was already built, and that update runs through
                // SafeActionUtil.Execute inside the handler.
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceStartServiceCommunication);

                if (!string.IsNullOrEmpty(coExistenceId))
                {
                    SafeActionUtil.Execute(() => _officeCoExistenceRepository.SetStatus(coExistenceId, OfficeCoExistenceStatus.Failed, DateTime.UtcNow));
                }

                var errorNotification = PublishUserErrorNotification(
                    NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceProcessStartFailed), 
                    NotificationMessage.Create(CommonMessageKeys.MessageOfficeCoExistenceProcessStartFailed));
                return CreateErrorResponse(errorNotification);
            }
            catch (Exception ex)
            {
                // Any other error is logged, marks the entry Failed if the id exists, and returns
                // the generic error response.
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceStart);

                if (!string.IsNullOrEmpty(coExistenceId))
                {
                    SafeActionUtil.Execute(() => _officeCoExistenceRepository.SetStatus(coExistenceId, OfficeCoExistenceStatus.Failed, DateTime.UtcNow));
                }

                return CreateDefaultErrorResponse();
            }
        }

        /// <summary>
        /// Stop the office co-existence process
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Read)]
        public NotificationActionResult Stop()
        {
            try
            {
                // Stop checks neither availability nor the migration state. It rebuilds the id
                // from the current domains and only sends the stop command, so it writes nothing
                // to the repository.
                var configuration = _dependencies.ConfigurationProvider.Configuration;
                var coExistenceId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
                var configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId;
                var stopMessage = new StopOfficeCoExistence
                {
                    ConfigurationId = configurationId,
                    Id = coExistenceId
                };
                _serviceCaller.SendCommand(() => _migrationServiceClient.StopOfficeCoExistenceProcess(stopMessage));
                var infoNotification = PublishCustomerInfoNotification(NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceProcessStopped), 
                    NotificationMessage.Create(CommonMessageKeys.MessageOfficeCoExistenceProcessStopped, GetProjectName(configurationId)));
                return CreateSuccessResponse(infoNotification);
            }
            catch (ServiceCommunicationException ex)
            {
                // A communication failure during stop is logged and reported to the user, and no
                // repository status is changed.
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceStopServiceCommunication);
                var errorNotification = PublishUserErrorNotification(NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceProcessStartFailed), 
                    NotificationMessage.Create(CommonMessageKeys.MessageOfficeCoExistenceProcessStartFailed));
                return CreateErrorResponse(errorNotification);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and mapped to the default error response.
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceStop);
            
                return CreateDefaultErrorResponse();
            }
        }

        /// <summary>
        /// Cleanup contacts
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Read)]
        public NotificationActionResult CleanupContacts()
        {
            // As in Start, the id stays empty until it is built, so the failure handlers below
            // write a status only after the id exists.
            var coExistenceId = string.Empty;
            try
            {
                var configuration = _dependencies.ConfigurationProvider.Configuration;
                var configurationId = _dependencies.ConfigurationProvider.CurrentConfigurationId;
                if (!_officeCoExistenceUtils.CoExistenceAvailable(configuration))
                {
                    var warningNotification = PublishUserWarningNotification(
                        NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceStartProcessFailed), 
                        NotificationMessage.Create(CommonMessageKeys.MessageMissingConfigurationParams));
                    return CreateErrorResponse(warningNotification);
                }
                
                // This counts the configuration's migration items whose export type is User. For
                // example, two User items and one item of another type give a count of 2, which is
                // not 0, so cleanup proceeds. Zero items return a warning instead.
                var isSyncUserBefore = _migrationItemRepository.GetByConfigurationId(configurationId).Where(p => p.ExportType == UserType.User).Count() != 0;

                if (!isSyncUserBefore)
                {
                    var warningNotification = PublishUserWarningNotification(
                        NotificationMessage.Create(CommonMessageKeys.OfficeCoExistenceMessageNoSyncUser),
                        NotificationMessage.Create(CommonMessageKeys.OfficeCoExistenceMessageCleanupNoContact, GetProjectName(configurationId)));
                    return CreateErrorResponse(warningNotification);
                }

                coExistenceId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
                // This sets the status of an existing entry instead of creating one, so it relies
                // on the row written by an earlier Start for the same domain pair.
                _officeCoExistenceRepository.SetStatus(coExistenceId, OfficeCoExistenceStatus.InProgress, DateTime.UtcNow);

                // 2. start the office co-existence process
                var startMessage = new StartOfficeCoExistence
                {
                    CustomerId = _dependencies.UserInfoProvider.CurrentUser.CustomerId,
                    ProjectId = _dependencies.UserInfoProvider.ProjectId,
                    UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                    ConfigurationId = configurationId,
                    Id = coExistenceId,
                    CleanupContacts = true
                };
                // This is the same start command that Start sends, with CleanupContacts set so
                // that the service runs contact cleanup under the same id.
                _serviceCaller.SendCommand(() => _migrationServiceClient.StartOfficeCoExistenceProcess(startMessage));
                var infoNotification = PublishCustomerInfoNotification(
                    NotificationMessage.Create(CommonMessageKeys.OfficeCoExistenceTitleStartCleanupContacts), 
                    NotificationMessage.Create(CommonMessageKeys.OfficeCoExistenceMessageStartCleanupContacts, GetProjectName(configurationId)));
                return CreateSuccessResponse(infoNotification);
            }
            catch (ServiceCommunicationException ex)
            {
                // A communication failure marks the entry Failed, but only once the id was built,
                // that is, after both checks above passed.
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceCleanupContactsServiceCommunication);

                if (!string.IsNullOrEmpty(coExistenceId))
                {
                    SafeActionUtil.Execute(() => _officeCoExistenceRepository.SetStatus(coExistenceId, OfficeCoExistenceStatus.Failed, DateTime.UtcNow));
                }

                var errorNotification = PublishUserErrorNotification(
                    NotificationMessage.Create(CommonMessageKeys.TitleOfficeCoExistenceProcessStartFailed), 
                    NotificationMessage.Create(CommonMessageKeys.MessageOfficeCoExistenceProcessStartFailed));
                return CreateErrorResponse(errorNotification);
            }
            catch (Exception ex)
            {
                // Any other error is logged, sets Failed when the id exists, and returns the
                // default error response.
                Logger.Error(ex, PowerByLogMessages.Errors.OfficeCoExistenceCleanupContacts);

                if (!string.IsNullOrEmpty(coExistenceId))
                {
                    SafeActionUtil.Execute(() => _officeCoExistenceRepository.SetStatus(coExistenceId, OfficeCoExistenceStatus.Failed, DateTime.UtcNow));
                }

                return CreateDefaultErrorResponse();
            }
        }

        /// <summary>
        /// Builds the model that GetState returns from the repository entry for the current domain
        /// pair and its progress rows. It returns null when no entry exists.
        /// </summary>
        private OfficeCoExistenceStatusModel GetCoExistenceStatus()
        {
            var configuration = _dependencies.ConfigurationProvider.Configuration;
            var coExistenceId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
            var coExistenceEntry = _officeCoExistenceRepository.GetById(coExistenceId);

            if (coExistenceEntry == null)
            {
                return null;
            }

            // The progress rows are used twice, once projected into the view steps and once passed
            // to IsCleanupContactsAvailable.
            var progress = _officeCoExistenceRepository.GetProgress(coExistenceId);
            // Each step name is localized from the step enum's description, and each status is
            // mapped to CSS classes. The projection is deferred until ToList below.
            var steps = progress.Select(e => new OfficeCoExistenceProgressStepModel
            {
                Name = Dependencies.LocalizationProvider.Get(e.Step.GetDescription()),
                Message = e.Message,
                CellClass = GetCellClass(e.Status),
                IconClass = GetIconClass(e.Status)
            });

            var result = new OfficeCoExistenceStatusModel
            {
                Status = Enum.GetName(typeof(OfficeCoExistenceStatus), coExistenceEntry.Status),
                SourceDomain = coExistenceEntry.SourceDomain,
                DestinationDomain = coExistenceEntry.DestinationDomain,
                CompletedOn = coExistenceEntry.CompletedOn,
                ProgressSteps = steps.ToList(),
                CleanupContactsAvailable = _officeCoExistenceUtils.IsCleanupContactsAvailable(coExistenceId, progress)
            };

            return result;
        }
        
        /// <summary>
        /// Used for notification text. If no configuration has this id, reading .Name throws, and
        /// the calling action's catch blocks handle that.
        /// </summary>
        private string GetProjectName(Guid configurationId)
        {
            return _configurationRepository.GetById(configurationId).Name;
        }

        /// <summary>
        /// For example, Paused gives "text-danger", the same as Failed and Skipped. Any status not
        /// listed gives an empty class.
        /// </summary>
        internal static string GetCellClass(OfficeCoExistenceProgressStepStatus status)
        {
            switch (status)
            {
                case OfficeCoExistenceProgressStepStatus.Finished:
                    return "text-success";
                case OfficeCoExistenceProgressStepStatus.Failed:
                case OfficeCoExistenceProgressStepStatus.Paused:
                case OfficeCoExistenceProgressStepStatus.Skipped:
                    return "text-danger";
                case OfficeCoExistenceProgressStepStatus.Running:
                    return "text-info";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Paused and Failed share the error icon while Skipped gets its own, unlike GetCellClass,
        /// which groups all three. Unlisted statuses give an empty class.
        /// </summary>
        internal static string GetIconClass(OfficeCoExistenceProgressStepStatus status)
        {
            switch (status)
            {
                case OfficeCoExistenceProgressStepStatus.Finished:
                    return "cmmi-check";
                case OfficeCoExistenceProgressStepStatus.Paused:
                case OfficeCoExistenceProgressStepStatus.Failed:
                    return "cmmi-error";
                case OfficeCoExistenceProgressStepStatus.Skipped:
                    return "cmmi-slash";
                case OfficeCoExistenceProgressStepStatus.Running:
                    return "cmmi-sync-right";
                default:
                    return string.Empty;
            }
        }
    }
}
