/*
 * Receives POSTed notifications about background work (environment scans, archived projects,
 * exports, reports, notifications, migration state, readiness scans, PowerShell stops and report
 * uploads) and forwards each to the IWebEventsToBrowser service, the readiness resolver or the
 * PowerShell helper. Every action wraps its forwarding call in try/catch. It answers 200 when the
 * call returns, and 500 with no body when anything throws, after logging the exception message.
 * Actions whose payload carries customer, user and configuration ids first call SetContexts, so
 * that context is set before the resolver or PowerShell helper runs. The controller holds no
 * per-request state beyond its injected services.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Services.Services;
using System;
using System.Web.Http;
using mireza.Common;
using NLog;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers.Command
{
    [RoutePrefix("/")]
    [AuthAccessTokenApi]
    public class CommandController : ApiController
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(CommandController));
        private readonly IWebEventsToBrowser _events;
        private readonly IPowerShellUtil _powerShellUtil;
        private readonly IMigrationReadinessEventResolver _migrationReadinessEventResolver;
        private readonly IUserContextSetter _userContextSetter;
        public CommandController(
            IWebEventsToBrowser webEventsToBrowser,
            IMigrationReadinessEventResolver migrationReadinessEventResolver,
            IUserContextSetter userContextSetter,
            IPowerShellUtil powerShellUtil)
        {
            // Each dependency is required: a null argument fails construction with
            // ArgumentNullException, so the actions below never null-check these fields.
            _events = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
            _migrationReadinessEventResolver = migrationReadinessEventResolver ?? throw new ArgumentNullException(nameof(migrationReadinessEventResolver));
            _userContextSetter = userContextSetter ?? throw new ArgumentNullException(nameof(userContextSetter));
            _powerShellUtil = powerShellUtil ?? throw new ArgumentNullException(nameof(powerShellUtil));
        }

        [HttpPost]
        public IHttpActionResult EnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info)
        {
            // The call is synchronous, so Ok() is returned only after
            // OnEnvironmentScanStateChanged has returned; any exception from it becomes a 500
            // response.
            try
            {
                _events.OnEnvironmentScanStateChanged(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("EnvironmentScanStateChanged: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult ArchiveProjectDeleted(ArchivedProjectDeletedInfo info)
        {
            try
            {
                // The info object is forwarded exactly as bound from the request body, so a null
                // body reaches the handler unchanged and the handler's behaviour decides the
                // status code.
                _events.OnArchivedProjectDeleted(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("Archived project deleted error: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult ExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info)
        {
            try
            {
                _events.OnExportRedisMigrationHistoryCompleted(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("ExportRedisMigrationHistoryCompleted.", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult GenerateReportCompleted(GenerateReportCompletedInfo info)
        {
            try
            {
                _events.OnGenerateReportCompleted(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("ExportRedisMigrationHistoryCompleted.", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult NewNotification(NewNotificationInfo info)
        {
            try
            {
                // This trace is written before forwarding, so the log shows the request arrived
                // even if OnNewNotification then throws.
                _logger.Trace("Precall Notification in Command");
                _events.OnNewNotification(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("ExportRedisMigrationHistoryCompleted.", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult OverallStateChanged(OverallMigrationStateInfo info)
        {
            try
            {
                _events.OnMigrationStateChanged(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("OverallStateChanged error: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult PollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest info)
        {
            try
            {
                // Context must be set before PollingScan runs. If info is null, reading CustomerId
                // throws, and the catch returns 500 without the resolver being called.
                SetContexts(info.CustomerId, info.UserId, info.ConfigurationId);
                _migrationReadinessEventResolver.PollingScan(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("PollingMigrationReadinessScan error: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult SecondaryMigrationServicesUpdated()
        {
            try
            {
                _events.OnSlavesUpdated();
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("PollingMigrationReadinessScan error: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult MigrationReadinessCompleted(PublishCompleteMigrationReadinessScanRequest info)
        {
            try
            {
                // The order matches the polling action: context first, then CompletedScan, so the
                // resolver is called after this request's ids have been set.
                SetContexts(info.CustomerId, info.UserId, info.ConfigurationId);
                _migrationReadinessEventResolver.CompletedScan(info);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("MigrationReadinessCompleted error: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult StopPowershellFunction(StopPowerShellFunction info)
        {
            try
            {
                SetContexts(info.CustomerId, info.UserId, info.ConfigurationId);
                // The PowerShell helper turns the stop request into an event result, which is then
                // pushed through OnPowerShellStopped. If the helper throws, no stopped event is
                // raised and the caller gets 500.
                var eventResult = _powerShellUtil.GetPowerShellResult(info);
                _events.OnPowerShellStopped(eventResult);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("StopPowershellFunction error: ", e.Message);
                return InternalServerError();
            }
        }

        [HttpPost]
        public IHttpActionResult EnvScanReportUploadCompleted(EnvScanReportUploadCompletedRequest info )
        {
            try
            {
                // If info is null, either this check or the property reads below throw, and the
                // catch block turns that into a 500.
                ThrowIf.Argument.IsNull(info, nameof(info));
                // Only Id, SignedUrl, State and ReportName are copied into the event args; any
                // other request fields are not forwarded.
                EnvScanReportUploadCompletedEventArgs args = new()
                {
                    Id = info.Id,
                    SignedUrl = info.SignedUrl,
                    State = info.State,
                    ReportName = info.ReportName
                };
                _events.OnEnvScanReportUploadCompleted(args);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.Error("EnvScanReportUploadCompletedEventArgs: ", e.Message);
                return InternalServerError();
            }
        }

        /// <summary>
        /// Passes the ids to the setter in a different order than this method receives them (user,
        /// customer, configuration), with an empty string as the fourth argument, then traces them.
        /// Exceptions are logged with the full exception object and swallowed, so callers continue
        /// to their handler even when the context could not be set.
        /// </summary>
        private void SetContexts(Guid customerId, Guid userId, Guid configurationId)
        {
            try
            {
                _userContextSetter.SetUserContext(userId, customerId, configurationId, string.Empty);
                _logger.Trace("Contexts set for customer = {0}, config = {1}, userid = {2}", customerId, configurationId, userId);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while settings contexts.");
            }
        }
    }
}
