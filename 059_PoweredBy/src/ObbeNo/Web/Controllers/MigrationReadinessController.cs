/*
 * Serves the HTTP endpoints that read, start, stop and download a migration readiness scan for the
 * signed-in user's current configuration. Every action takes the configuration id from the current
 * user's configuration info and passes it to the readiness helper, which builds the scan state and
 * starts or stops the scan. Before starting, the stored configuration has its source and
 * destination connections merged into it and is saved back. Most actions log failures and return
 * an error response built from ServerErrorTitleKey, but Results has no handler and signals a
 * missing file as 404.
 */
namespace PoweredBy.Web.Controllers
{
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;
    using mireza.Common;
    using NLog;
    using Pri.LongPath;
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Web.Http;
    using Domain.Interfaces;
    using Domain.UsersExport;
    using Helpers;
    using MigrationInterface;
    using PoweredBy.Web.Models.MigrationReadiness;

    /// <summary>
    /// The class-level Authorize requires an authenticated caller, and each action also carries
    /// AuthorizeAction with LocalOnly access.
    /// </summary>
    [Authorize]
    public class MigrationReadinessController : BaseApiController
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MigrationReadinessController");

        private readonly IMigrationReadinessHelper _readinessHelper;
        private readonly IUserManager _userManager;
        private readonly mireza.Common.ICacheProvider _cacheProvider;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly DataAccess.Repositories.Interfaces.IConfigurationRepository _configurationRepository;

        public MigrationReadinessController(ICommonWebDependencies dependencies, IMigrationReadinessHelper readinessHelper, IUserManager userManager, mireza.Common.ICacheProvider cacheProvider, IConnectionConfigurationHelper connectionConfigurationHelper, DataAccess.Repositories.Interfaces.IConfigurationRepository configurationRepository) : base(dependencies)
        {
            // Each dependency is null-checked at construction, so a missing registration fails
            // when the controller is created rather than on a later request.
            _readinessHelper = readinessHelper ?? throw new ArgumentNullException(nameof(readinessHelper));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        public ActionResult<MigrationReadinessScanState> State(bool includeTests = false)
        {
            try
            {
                return CreateSuccessResponse(PrepareResult(includeTests));
            }
            catch (Exception e)
            {
                const string errorMessage = "Cannot get current state of migration readiness scan.";
                _logger.Error(e, errorMessage);

                return CreateErrorResponse<MigrationReadinessScanState>(ServerErrorTitleKey, errorMessage);
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        [AuditAction("Audit_Migration_Readiness_Start_Action")]
        public ActionResult Start()
        {
            try
            {
                // The state is built without tests because only its Status is needed here.
                // Running, Paused and Collecting count as active, so a second start while any of
                // these holds is refused with a warning.
                var state = PrepareResult(false);
                if (state.Status == MigrationReadinessStatus.Running || state.Status == MigrationReadinessStatus.Paused || state.Status == MigrationReadinessStatus.Collecting)
                {
                    var message = string.Format(StringConstants.MigrationReadinessScanAlreadyRunningText, GetCurrentConfigurationId());
                    _logger.Warn(message);
                    return CreateErrorResponse(ServerErrorTitleKey, message);
                }
                
                // Merge connections and connection-configuration-files when merging
                var configuration = _configurationRepository.GetById(GetCurrentConfigurationId());
                _dependencies.ConfigurationProvider.GetConfiguration(GetCurrentConfigurationId(), false);

                // Both connection ids are nullable, and lifted comparisons against null yield
                // false, so the merge runs only when both ids are set and positive; for example,
                // source 5 with a null destination skips the merge and starts the scan with the
                // stored configuration unchanged.
                if (configuration.SourceConnectionId > 0 && configuration.DestinationConnectionId > 0)
                {
                    // The merged configuration is serialized back onto the entity and saved under
                    // the current user's id, so the stored entry carries the merged connections
                    // and files before the scan is requested.
                    var mergedConfiguration = _connectionConfigurationHelper.MergeConnectionsToConfiguration(configuration.SourceConnectionId.Value, configuration.DestinationConnectionId.Value, _dependencies.UserInfoProvider.CurrentUser.CustomerId, GetCurrentConfigurationId());
                    _connectionConfigurationHelper.MergeConnectionFiles(configuration.SourceConnectionId.Value, configuration.DestinationConnectionId.Value, GetCurrentConfigurationId());
                    configuration.Configuration = Domain.ConfigurationManagment.ConfigurationUtils.SerializeConfiguration(mergedConfiguration, GetCurrentConfigurationId());

                    // Update configuration entry
                    _configurationRepository.Update(configuration, _dependencies.UserInfoProvider.CurrentUser.UserId);
                }
                
                // StartScan runs only after the active-status check and the optional merge; if the
                // merge or update throws, the scan is not started.
                _readinessHelper.StartScan(GetCurrentConfigurationId());
                var notification = CreateSuccessResponseNotification(NotificationConstants.MigrationReadinessScanJobStartedTitle, NotificationConstants.MigrationReadinessScanJobStarted);
                return CreateSuccessResponse(notification);
            }
            catch (ServiceCommunicationException commEx)
            {
                const string errorMessage = "Cannot communicate with scan engine while trying to start migration readiness scan.";
                _logger.Error(commEx, errorMessage);
                return CreateErrorResponse(ServerErrorTitleKey, errorMessage);
            }
            catch (Exception e)
            {
                var errorMessage = "Cannot start migration readiness scan.";
                _logger.Error(e, "Cannot start migration readiness scan.");
                return CreateErrorResponse(ServerErrorTitleKey, errorMessage);
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        [AuditAction("Audit_Migration_Readiness_Cancel_Action")]
        public ActionResult Stop()
        {
            // Stop does not check the current status first; it forwards the request and reports
            // that cancellation was initiated, not that it finished.
            try
            {
                _readinessHelper.StopScan(GetCurrentConfigurationId());
                var notification = CreateSuccessResponseNotification(NotificationConstants.MigrationReadinessCancelInitiatedTitle, NotificationConstants.MigrationReadinessCancelInitiated);
                return CreateSuccessResponse(notification);
            }
            catch (ServiceCommunicationException commEx)
            {
                const string errorMessage = "Cannot communicate with scan engine while trying to stop migration readiness scan.";
                _logger.Error(commEx, errorMessage);
                return CreateErrorResponse(ServerErrorTitleKey, errorMessage);
            }
            catch (Exception e)
            {
                var errorMessage = "Cannot stop migration readiness scan.";
                _logger.Error(e, errorMessage);
                return CreateErrorResponse(ServerErrorTitleKey, errorMessage);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        [Marker]
        public HttpResponseMessage Results()
        {
            var state = PrepareResult(false);

            if (string.IsNullOrEmpty(state.ResultsPath) || !File.Exists(state.ResultsPath))
            {
                throw new System.Web.Http.HttpResponseException(HttpStatusCode.NotFound);
            }

            // The opened file stream is handed to StreamContent, which owns it and releases it
            // when the response is disposed after sending.
            var response = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StreamContent(File.OpenRead(state.ResultsPath))
            };

            // The file is sent as a JSON attachment named after the last segment of ResultsPath,
            // so browsers download it instead of rendering it.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(state.ResultsPath)
            };

            return response;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        [Marker]
        public ActionResult<bool> IsOtherRunning()
        {
            try
            {
                return CreateSuccessResponse(_readinessHelper.IsOtherRunning(GetCurrentConfigurationId()));
            }
            catch (Exception e)
            {
                const string errorMessage = "Cannot get current state of migration readiness scan.";
                _logger.Error(e, errorMessage);

                return CreateErrorResponse<bool>(ServerErrorTitleKey, errorMessage);
            }
        }


        private MigrationReadinessScanState PrepareResult(bool includeTests)
        {
            return _readinessHelper.BuildScanState(GetCurrentConfigurationId(), includeTests);
        }


        /// <summary>
        /// The id is read from the current user on every call, so Start looks it up several times
        /// during one request.
        /// </summary>
        private Guid GetCurrentConfigurationId()
        {
            return _dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId;
        }

        /// <summary>
        /// Both keys are wrapped as localizable messages and published to the user through the base
        /// controller; the returned notification becomes the success response body.
        /// </summary>
        private Domain.Models.Notification.INotification CreateSuccessResponseNotification(string titleKey, string messageKey)
        {
            return PublishUserSuccessNotification(PoweredBy.Domain.Localization.NotificationMessage.Create(titleKey), PoweredBy.Domain.Localization.NotificationMessage.Create(messageKey));
        }
    }
}
