/*
 * Exposes the connection test for a saved platform connection as a start, poll and stop sequence
 * over the gRPC test-connection client. A start call builds a source or destination request from
 * the current user context and returns the service's TestStartModel. The client then polls
 * GetProgress with a task id and can end the test with Stop using the same id. Every call goes
 * through the shared service caller. Any failure is logged, audited and turned into the generic
 * server error response instead of being thrown.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using PoweredBy.Web.Models;
using System;
using System.Web.Http;
using NLog;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class PlatformConnectionTestController : BaseConnectionsApiController
    {
        /// <summary>
        /// Built once per controller instance from the gRPC factory in the constructor.
        /// </summary>
        private readonly ITestConnectionService _testClientService;
        private readonly IServiceCaller _serviceCaller;
        private readonly IToolsService _platformService;
        private readonly IMigrationItemRepository _migrationItemRepository;

        private static readonly Logger logger = LogManager.GetLogger(nameof(PlatformConnectionTestController));

        /// <summary>
        /// dependencies goes to the base constructor without a check here, while each of the other
        /// three is rejected when null.
        /// </summary>
        public PlatformConnectionTestController(ICommonWebDependencies dependencies, IMigrationItemRepository migrationItemRepository,
            IGrpcClientsFactory grpcClientsFactory, IServiceCaller serviceCaller)
            : base(dependencies)
        {
            if (grpcClientsFactory == null)
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            if (serviceCaller == null)
                throw new ArgumentNullException(nameof(serviceCaller));
            if (migrationItemRepository == null)
                throw new ArgumentNullException(nameof(migrationItemRepository));

            _testClientService = grpcClientsFactory.BuildTestConnectionClientService();
            _serviceCaller = serviceCaller;
            _migrationItemRepository = migrationItemRepository;
            _platformService = grpcClientsFactory.BuildToolsClientService();
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Start_Test_Connection_Action")]
        public NotificationActionResult<TestStartModel> StartConnectionTestForSourcePlatform(int connectionId)
        {
            NotificationActionResult<TestStartModel> res;
            try
            {
                // Builds the request for this connection id from the current user context, with
                // the Source test type.
                var sourceRequest = MigrationRequestHelper.BuildTestPlatformConnectionRequest(this.Dependencies.UserContext, connectionId, TestConnnectionType.Source, true);

                // .Result blocks until the gRPC call finishes. A fault arrives wrapped in an
                // AggregateException, which the catch below handles like any other exception.
                var serviceResult = _serviceCaller.SendMessage(() => _testClientService.StartTest(sourceRequest).Result);

                res = new NotificationActionResult<TestStartModel>()
                {
                    Status = new Status(true),
                    Value = serviceResult
                };
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // All four actions audit their failures under this same key.
                this.Dependencies.AuditManager.AuditError("Audit_Get_Platform_URL_Action", ex);
                res = CreateErrorResponse<TestStartModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return res;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Start_Test_Connection_Action")]
        public NotificationActionResult<TestStartModel> StartConnectionTestForDestinationPlatform(int connectionId)
        {
            NotificationActionResult<TestStartModel> res;
            try
            {
                // Same as the source start except for the Destination test type.
                var destinationRequest = MigrationRequestHelper.BuildTestPlatformConnectionRequest(this.Dependencies.UserContext, connectionId, TestConnnectionType.Destination, true);

                var serviceResult = _serviceCaller.SendMessage(() => _testClientService.StartTest(destinationRequest).Result);

                res = new NotificationActionResult<TestStartModel>()
                {
                    Status = new Status(true),
                    Value = serviceResult
                };
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Platform_URL_Action", ex);
                res = CreateErrorResponse<TestStartModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return res;
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [ConfigurationExists(true)]
        public NotificationActionResult<ConnectionTestResultModel> GetProgress(string taskId)
        {
            try
            {
                var serviceResult = _serviceCaller.SendMessage<ConnectionTestResultModel>(() => _testClientService.GetProgress(BuildTestProgressRequest(taskId)).Result);

                // Renumbers the results in list order and overwrites any ids the service sent; for
                // example, three results get ids 0, 1 and 2. A null result or an empty list is
                // returned as it is.
                if (serviceResult != null && serviceResult.Results != null && serviceResult.Results.Count > 0)
                {
                    int i = 0;
                    serviceResult.Results.ForEach(r => r.Id = i++);
                }

                return new NotificationActionResult<ConnectionTestResultModel>()
                {
                    Status = new Status(true),
                    Value = serviceResult,
                };
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Platform_URL_Action", ex);
                return CreateErrorResponse<ConnectionTestResultModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Stop_Test_Connection_Action")]
        [ConfigurationExists(true)]
        public NotificationActionResult Stop(string taskId)
        {
            try
            {
                // Stop sends a command with no result, so success here means only that the call
                // did not throw.
                _serviceCaller.SendCommand(() => _testClientService.Stop(BuildTestProgressRequest(taskId)));
                return CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Get_Platform_URL_Action", ex);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Pairs the task id with the caller's customer, user, user agent and IP address. taskId is
        /// passed through as given, even when null or empty.
        /// </summary>
        private TestConnectionProgressRequest BuildTestProgressRequest(string taskId)
        {
            return new TestConnectionProgressRequest()
            {
                CustomerId = this.Dependencies.UserContext.CustomerId,
                UserId = this.Dependencies.UserContext.UserId,
                UserAgent = this.Dependencies.UserContext.UserAgent,
                IpAddress = this.Dependencies.UserContext.IpAddress,
                TaskId = taskId,
            };
        }
    }
}
