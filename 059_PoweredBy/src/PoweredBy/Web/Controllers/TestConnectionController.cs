/*
 * Starts, polls and stops connection tests run by a remote service over gRPC. A start action
 * builds a request from the caller's context and a configuration id, sends it through the service
 * caller and returns the resulting task model. The client then polls GetProgress and may call Stop
 * with the task id it got back; both build their request from the same user context plus that id.
 * Every action catches any failure, logs and audits it, and returns a generic server-error
 * notification instead of throwing.
 */
using System;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Enums;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Platforms;
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using Newtonsoft.Json;
using NLog;

namespace PoweredBy.Web.Controllers
{
    [Authorize, ConfigurationExists(false)]
    public class TestConnectionController : BaseApiController
    {
        private readonly ITestConnectionService _testConnectionService;
        private readonly IServiceCaller _serviceCaller;
        private readonly IToolsService _toolsService;
        private readonly PoweredBy.DataAccess.Repositories.Interfaces.IMigrationItemRepository _migrationItemRepository;

        /// <summary>
        /// serviceCaller, migrationItemRepository and grpcClientsFactory are null-checked before
        /// use, while dependencies goes straight to the base class.
        /// </summary>
        public TestConnectionController(ICommonWebDependencies dependencies,
            PoweredBy.DataAccess.Repositories.Interfaces.IMigrationItemRepository migrationItemRepository,
            IGrpcClientsFactory grpcClientsFactory,
            IServiceCaller serviceCaller) : base(dependencies)
        {
            if (serviceCaller == null)
            {
                throw new ArgumentNullException(nameof(serviceCaller));
            }

            if (migrationItemRepository == null)
            {
                throw new ArgumentNullException(nameof(migrationItemRepository));
            }

            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }

            // The factory is asked once per controller instance, so every action on this instance
            // uses the same client objects.
            _testConnectionService = grpcClientsFactory.BuildTestConnectionClientService();
            _toolsService = grpcClientsFactory.BuildToolsClientService();
            _serviceCaller = serviceCaller;
            this._migrationItemRepository = migrationItemRepository;
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(TestConnectionController));

        [HttpGet, AuthorizeAction(AccessLevel.CustomerUser)]
        [AuditAction("Audit_Start_Test_Connection_Action")]
        public NotificationActionResult<TestStartModel> StartTestSourcePlatform(SourcePlatform platform)
        {
            NotificationActionResult<TestStartModel> result;
            try
            {
                // The request is built from the user context and the signed-in user's
                // configuration id and marked as a Source test. Its final flag is false;
                // StartTestEmailSend is the only action here that passes true.
                var request = PoweredBy.Web.Helpers.MigrationRequestHelper.BuildTestConnectionRequest(this.Dependencies.UserContext, this.Dependencies.UserInfoProvider.ConfigurationId, MelveVia.Grpc.Common.Models.Enums.TestConnnectionType.Source, false);
                // .Result blocks the request thread until the gRPC call finishes and throws if the
                // task faulted.
                var startModel = _serviceCaller.SendMessage(() => { return _testConnectionService.StartTest(request).Result; });

                // The success status carries whatever model the service returned, null included.
                result = new NotificationActionResult<TestStartModel> { Status = new Status(true), Value = startModel };
            }
            catch (Exception exception)
            {
                // The failure detail goes only to the log and the audit trail. The client sees
                // just the generic server error title and message keys.
                Logger.Error(exception);
                Dependencies.AuditManager.AuditError("start test connection", exception);
                result = CreateErrorResponse<TestStartModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        [HttpGet, AuthorizeAction(AccessLevel.CustomerUser)]
        [AuditAction("Audit_Start_Test_Connection_Action")]
        public NotificationActionResult<TestStartModel> StartTestDestinationPlatform(DestinationPlatform platform)
        {
            NotificationActionResult<TestStartModel> result;
            try
            {
                // Identical to the source start except for the Destination test type.
                var request = PoweredBy.Web.Helpers.MigrationRequestHelper.BuildTestConnectionRequest(this.Dependencies.UserContext, this.Dependencies.UserInfoProvider.ConfigurationId, MelveVia.Grpc.Common.Models.Enums.TestConnnectionType.Destination, false);

                var startModel = _serviceCaller.SendMessage(() => { return _testConnectionService.StartTest(request).Result; });

                result = new NotificationActionResult<TestStartModel> { Status = new Status(true), Value = startModel };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                Dependencies.AuditManager.AuditError("start test connection", exception);
                result = CreateErrorResponse<TestStartModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;

        }

        [HttpGet, AuthorizeAction(AccessLevel.CustomerUser)]
        [ConfigurationExists(true)]
        public NotificationActionResult<ConnectionTestResultModel> GetProgress(string taskId)
        {
            try
            {
                // A fresh progress request is built per poll, so each one carries the current
                // caller's identity along with the task id.
                var progress = _serviceCaller.SendMessage(() => { return _testConnectionService.GetProgress(GetProgressRequest(taskId)).Result; });

                // Guards against a null model or an empty or null result list. In those cases the
                // model is returned unchanged as a success.
                if (progress != null && progress.Results != null && progress.Results.Count > 0)
                {
                    // Renumbers results by position, overwriting any Id the service sent. Three
                    // results get Ids 0, 1 and 2 in list order.
                    var nextId = 0;
                    progress.Results.ForEach(testResult => { testResult.Id = nextId++; });
                }

                return new NotificationActionResult<ConnectionTestResultModel> { Status = new Status(true), Value = progress };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                Dependencies.AuditManager.AuditError("get test connection progress", e);
                return CreateErrorResponse<ConnectionTestResultModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet, AuthorizeAction(AccessLevel.CustomerUser)]
        [AuditAction("Audit_Stop_Test_Connection_Action")]
        [ConfigurationExists(true)]
        public NotificationActionResult Stop(string taskId)
        {
            try
            {
                // Success is reported as soon as SendCommand returns without throwing; no value
                // from the service is inspected.
                _serviceCaller.SendCommand(() => { _testConnectionService.Stop(GetProgressRequest(taskId)); });
                return CreateSuccessResponse();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                Dependencies.AuditManager.AuditError("stop test connection", e);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet, AuthorizeAction(AccessLevel.CustomerUser)]
        [AuditAction("Audit_Start_Test_Connection_Action")]
        [ConfigurationExists(true)]
        public NotificationActionResult<TestStartModel> StartTestEmailSend(Guid configurationId)
        {

            NotificationActionResult<TestStartModel> result;
            try
            {
                // Unlike the other start actions, the configuration id comes from the request
                // rather than the signed-in user, and the final flag is true. It is still a
                // Destination-type test.
                var request = PoweredBy.Web.Helpers.MigrationRequestHelper.BuildTestConnectionRequest(this.Dependencies.UserContext, configurationId, MelveVia.Grpc.Common.Models.Enums.TestConnnectionType.Destination, true);
                var startModel = _serviceCaller.SendMessage(() => { return _testConnectionService.StartTest(request).Result; });

                result = new NotificationActionResult<TestStartModel> { Status = new Status(true), Value = startModel };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                Dependencies.AuditManager.AuditError("start test connection", exception);
                result = CreateErrorResponse<TestStartModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        /// <summary>
        /// Carries only the caller identity and the task id. taskId is passed through unchanged,
        /// null or empty included.
        /// </summary>
        private MelveVia.Grpc.Common.Models.TestConnection.TestConnectionProgressRequest
            GetProgressRequest(string taskId) =>
            new TestConnectionProgressRequest
            {
                CustomerId = Dependencies
                    .UserContext
                    .CustomerId,
                UserId = Dependencies
                    .UserContext
                    .UserId,
                UserAgent = Dependencies
                    .UserContext
                    .UserAgent,
                IpAddress = Dependencies
                    .UserContext
                    .IpAddress,
                TaskId = taskId
            };
    }
}
