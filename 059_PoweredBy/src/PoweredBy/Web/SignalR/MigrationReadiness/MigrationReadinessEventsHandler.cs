/*
 * Turns migration readiness scan messages from NServiceBus into pushes to the browser. For a
 * completed scan it builds the scan state, audits the message and publishes a completion
 * notification. It then wraps everything in a NotificationActionResult and sends it through
 * OnMigrationReadinessComplete. For a polling message it only builds the state and sends a plain
 * ActionResult through OnMigrationReadinessPolling. When building the state or the completion
 * steps throws, it publishes an error notification and logs the exception. A failed result
 * carrying the exception message is then pushed instead, so these build failures do not propagate
 * out of Handle.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using NServiceBus;
using PoweredBy.Common;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.MigrationReadiness;
using PoweredBy.Web.Models.Notifications;
using System;
using Newtonsoft.Json;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Web.SignalR.MigrationReadiness
{
    /// <summary>
    /// NServiceBus message event handler
    /// Processes the result and events from Migration Readiness
    /// </summary>
    public class MigrationReadinessEventsHandler :
        IHandleMessages<CompleteMigrationReadinessScan>,
        IHandleMessages<PollingMigrationReadinessScan>
    {
        private readonly IWebEventsToBrowser _webEventsToBrowser;
        private readonly ICommonWebDependencies _commonDependencies;
        private readonly IMigrationReadinessHelper _readinessHelper;

        public MigrationReadinessEventsHandler(IWebEventsToBrowser eventsToBrowser, ICommonWebDependencies dependencies, IMigrationReadinessHelper readinessHelper)
        {
            // All three dependencies are required; null is rejected at construction.
            _webEventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException(nameof(eventsToBrowser));
            _commonDependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _readinessHelper = readinessHelper ?? throw new ArgumentNullException(nameof(readinessHelper));
        }

        /// <summary>
        /// Static, so all handler instances share the "WebSite.MigrationReadiness" logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("WebSite.MigrationReadiness");

        public void Handle(CompleteMigrationReadinessScan message)
        {
            logger.Debug("MigrationReadinessEventsHandler-Handle: ");

            // Echoes the message's Id and ConfigurationId next to the built state, so the browser
            // gets them with the result.
            var result = new MigrationReadinessEventResult
            {
                EventId = message.Id,
                ConfigurationId = message.ConfigurationId,
                ScanState = BuildReadinessChecks(message)
            };
            // Pushed even on failure; ScanState then has Success=false and the exception message.
            this._webEventsToBrowser.OnMigrationReadinessComplete(result);
        }

        public void Handle(PollingMigrationReadinessScan message)
        {
            logger.Debug("MigrationReadinessEventsHandler-Handle: ");
            var result = new MigrationReadinessEventResult
            {
                EventId = message.Id,
                ConfigurationId = message.ConfigurationId,
                ScanState = BuildResultState(message)
            };
            this._webEventsToBrowser.OnMigrationReadinessPolling(result);
        }

        /// <summary>
        /// The order is build state, audit, notify. If BuildScanState throws, no audit or
        /// completion notification happens, only the error notification. If auditing throws after
        /// the state was built, that state is dropped and the error result is returned.
        /// </summary>
        private ActionResult<MigrationReadinessScanState> BuildReadinessChecks(CompleteMigrationReadinessScan e)
        {
            try
            {
                logger.Debug("BuildResultState: ");

                //Build the state with the scan results
                var state = _readinessHelper.BuildScanState(e.ConfigurationId, true);


                //Audit the scan
                AuditScanResult(AuditMessages.MigrationReadinessScanResult, "BuildReadinessChecks", e);

                //Notify the user when the scan is completed.
                var notification = CreateNotification(NotificationMessages.MigrationReadinessScanCompleted, NotificationMessages.MigrationReadinessScanCompletedDescription, NotificationType.International, NotificationLevel.Information);

                // The success result carries the completion notification just published and the
                // localization provider, with the built state as Value.
                return new NotificationActionResult<MigrationReadinessScanState>(notification, _commonDependencies.LocalizationProvider)
                {
                    Status = new MelveVia.Grpc.Common.Models.Status(true),
                    Value = state
                };
            }
            catch (Exception ex)
            {
                // The error notification has type ErrorMessage but level Information; it is
                // published before the failure result is built.
                var notification = CreateNotification(NotificationMessages.MigrationReadinessScanError, NotificationMessages.MigrationReadinessScanErrorDescription, NotificationType.ErrorMessage, NotificationLevel.Information);

                return HandleScanError(ex, notification);
            }
        }

        /// <summary>
        /// Polling path: it builds the same scan state, with no audit and no completion
        /// notification. A failure still publishes an error notification, once for each failed
        /// poll.
        /// </summary>
        private ActionResult<MigrationReadinessScanState> BuildResultState(PollingMigrationReadinessScan e)
        {
            //Build the state with the scan results
            try
            {
                logger.Debug("BuildResultState: ");
                var state = _readinessHelper.BuildScanState(e.ConfigurationId, true);

                // A plain ActionResult, so a polling success carries no notification.
                return new ActionResult<MigrationReadinessScanState>()
                {
                    Status = new MelveVia.Grpc.Common.Models.Status(true),
                    Value = state
                };
            }
            catch (Exception ex)
            {
                var notification = CreateNotification(NotificationMessages.MigrationReadinessScanError, NotificationMessages.MigrationReadinessScanErrorDescription, NotificationType.ErrorMessage, NotificationLevel.Information);
                return HandleScanError(ex, notification);
            }
        }

        /// <summary>
        /// Logs the exception and returns a failed Status whose Message is the exception's message;
        /// Value stays unset. Without a notification the same failure status comes back as a plain
        /// ActionResult.
        /// </summary>
        private ActionResult<MigrationReadinessScanState> HandleScanError(Exception e, INotification notification)
        {
            logger.Error(e, "MigrationReadinessEventsHandler-HandleScanError.");

            if (notification != null)
            {

                return new NotificationActionResult<MigrationReadinessScanState>(notification, _commonDependencies.LocalizationProvider)
                {
                    Status = new MelveVia.Grpc.Common.Models.Status()
                    {
                        Success = false,
                        Message = e.Message
                    }
                };
            }

            return new ActionResult<MigrationReadinessScanState>()
            {
                Status = new MelveVia.Grpc.Common.Models.Status()
                {
                    Success = false,
                    Message = e.Message
                }
            };
        }

        /// <summary>
        /// The message and subject are built from resource keys. The notification is created for
        /// the current user from UserInfoProvider and published here, before the caller returns its
        /// result for the browser push.
        /// </summary>
        private INotification CreateNotification(string messageKey, string subjectKey, NotificationType type, NotificationLevel level)
        {
            var message = NotificationMessage.Create(messageKey);
            var subject = NotificationMessage.Create(subjectKey);
            var notification = _commonDependencies.NotificationManager.CreateBuilder(_commonDependencies.UserInfoProvider).Create(message, subject, MetaType.CategorizedMessage, level, type);
            notification.Publish();
            return notification;
        }

        /// <summary>
        /// Audits under the fixed action name "WebSite.MigrationReadiness". The result is
        /// serialized whole with Json.NET as the audit detail, and null gives no detail.
        /// </summary>
        private void AuditScanResult(string auditKey, string actionName, object result)
        {
            var action = "WebSite.MigrationReadiness";
            var serializedResult = result != null ? JsonConvert.SerializeObject(result) : null;

            _commonDependencies.AuditManager.AuditAction(AuditMessage.Create(auditKey), action, actionName, serializedResult);
        }
    }
}
