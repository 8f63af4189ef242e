/*
 * Turns migration-readiness scan events received through gRPC into browser notifications. Each
 * public handler wraps the request id and configuration id with a scan state built from the
 * configuration and passes the result to the matching browser-push method. A completed scan also
 * writes an audit entry and publishes an info notification. Polling updates carry only the state.
 * A failure in either path publishes a warning notification and sends a failed status with the
 * exception message and no value, so the handlers themselves do not rethrow those errors.
 */
using System;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.MigrationReadiness;
using NLog;
using Newtonsoft.Json;

namespace PoweredBy.Web.Helpers
{
    public class MigrationReadinessEventResolver : IMigrationReadinessEventResolver
    {
        /// <summary>
        /// One static logger shared by all instances.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(".MigrationReadiness");
        private readonly ICommonDependencies _commonDependencies;
        private readonly IMigrationReadinessHelper _migrationReadinessHelper;
        private readonly IWebEventsToBrowser _webEventsToBrowser;

        public MigrationReadinessEventResolver(ICommonDependencies commonDependencies, IMigrationReadinessHelper migrationReadinessHelper, IWebEventsToBrowser webEventsToBrowser)
        {
            _commonDependencies = commonDependencies ?? throw new ArgumentNullException(nameof(commonDependencies));
            _migrationReadinessHelper = migrationReadinessHelper ?? throw new ArgumentNullException(nameof(migrationReadinessHelper));
            _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
        }

        public void CompletedScan(PublishCompleteMigrationReadinessScanRequest request)
        {
            logger.Trace("MigrationReadinessEventResolver", "CompletedScan");
            var result = new MigrationReadinessEventResult
            {
                EventId = request.Id,
                ConfigurationId = request.ConfigurationId,
                ScanState = BuildCompletedScanResult(request)
            };
            // Building the result happens before this push, so any notification it creates has
            // already been published when the browser receives the event.
            _webEventsToBrowser.OnMigrationReadinessComplete(result);
        }

        public void PollingScan(PublishPollingMigrationReadinessScanRequest request)
        {
            logger.Trace("MigrationReadinessEventResolver", "PollingScan");
            var result = new MigrationReadinessEventResult
            {
                EventId = request.Id,
                ConfigurationId = request.ConfigurationId,
                ScanState = BuildPollingScanResult(request)
            };
            _webEventsToBrowser.OnMigrationReadinessPolling(result);
        }

        private ActionResult<MigrationReadinessScanState> BuildCompletedScanResult(PublishCompleteMigrationReadinessScanRequest request)
        {
            try
            {
                logger.Debug("Enter NORMAL | QUIET");
                // The audit entry is written only after the state is built, so a failing build
                // leaves no "Stop" entry. A throwing audit also lands in the catch block and
                // produces the warning result.
                var scanState = _migrationReadinessHelper.BuildScanState(request.ConfigurationId, true);
                AuditActionQuietly(".MigrationReadiness", "Stop", request);

                // BuildNotification publishes the notification as it creates it, and that same
                // notification is attached to the returned result.
                return new NotificationActionResult<MigrationReadinessScanState>(BuildNotification(".MigrationReadiness", ".Scan Complete", NotificationType.Info, NotificationLevel.INFO), _commonDependencies.LocalizationProvider)
                {
                    Status = new Status(true, null),
                    Value = scanState
                };
            }
            catch (Exception ex)
            {
                var notification = BuildNotification(".MigrationReadiness", ".Incomplete Scan", NotificationType.Warning, NotificationLevel.INFO);
                return DisplayEmptyStateOnException(ex, notification);
            }

        }

        private ActionResult<MigrationReadinessScanState> BuildPollingScanResult(PublishPollingMigrationReadinessScanRequest request)
        {
            try
            {
                logger.Debug("Enter NORMAL | QUIET");
                // Same state build as for a completed scan, but with no audit and no notification
                // on success, so repeated polls do not produce messages.
                var scanState = _migrationReadinessHelper.BuildScanState(request.ConfigurationId, true);
                return new ActionResult<MigrationReadinessScanState>
                {
                    Status = new Status(true, null),
                    Value = scanState
                };
            }
            catch (Exception ex)
            {
                var notification = BuildNotification(".MigrationReadiness", ".Incomplete Scan", NotificationType.Warning, NotificationLevel.INFO);
                return DisplayEmptyStateOnException(ex, notification);

            }
        }
        private ActionResult<MigrationReadinessScanState> DisplayEmptyStateOnException(Exception e, INotification notification)
        {
            logger.Error(e, "Exception in MigrationReadinessScanSettings");
            // Callers in this class always pass a notification. The plain result below is the
            // fallback when there is none.
            if (notification != null)
            {
                return new NotificationActionResult<MigrationReadinessScanState>(notification, _commonDependencies.LocalizationProvider)
                {
                    Status = new Status { Success = false, Message = e.Message }
                };
            }
            return new ActionResult<MigrationReadinessScanState>
            {
                Status = new Status { Success = false, Message = e.Message }
            };

        }

        private INotification BuildNotification(string title, string message, NotificationType notificationType, NotificationLevel notificationLevel)
        {
            var titleMessage = NotificationMessage.Create(title);
            var mainMessage = NotificationMessage.Create(message);
            // The builder is created for the current user provider, so the notification belongs to
            // the user context of that provider.
            var result = _commonDependencies.NotificationManager.CreateBuilder(_commonDependencies.UserInfoProvider).Create(titleMessage, mainMessage, PoweredBy.Common.Notification.MetaType.Standard, notificationLevel, notificationType);

            // Publishing happens here, so every call sends a notification even if the caller
            // discards the result.
            result.Publish();

            return result;
        }        

        private void AuditActionQuietly(string message, string action, object data)
        {
            var controller = ".MigrationReadiness";
            // The whole request object is serialized to JSON as the audit value, and a null object
            // gives a null value.
            var newValue = data != null ? JsonConvert.SerializeObject(data) : null;
            _commonDependencies.AuditManager.AuditAction(AuditMessage.Create(message), controller, action, newValue);
        }

    }
}
