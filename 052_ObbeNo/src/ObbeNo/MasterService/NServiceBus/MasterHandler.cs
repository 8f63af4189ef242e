/*
 * Receives master-side migration messages from NServiceBus and passes each one to the master
 * migration service. Every handler wraps its work in the inherited Handle helper, giving it a
 * start text and a finished text, and sometimes LogLevel.Debug. Query handlers run the service
 * call on a thread-pool task and block on its Result. They then reply on the bus with the answer,
 * or with a fallback value if the service threw. Command handlers start a task without waiting for
 * it, so the wrapped action returns while the service may still be working. A few handlers call
 * the service directly on the handling thread.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using NServiceBus;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus;
using System;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.NServiceBus
{
    /// <summary>
    /// One instance answers every message type listed here; each Handle overload is chosen by
    /// NServiceBus from the incoming message type.
    /// </summary>
    public class MasterHandler :
        BaseNServiceBusHandle,
        IHandleMessages<StartMigrationRequest>,
        IHandleMessages<StopMigrationCommand>,
        IHandleMessages<MigrationStateRequest>,
        IHandleMessages<MigrationProcessStateInfoRequest>,
        IHandleMessages<ConnectedServersRequest>,
        IHandleMessages<MasterStopMigrationItemRequest>,
        IHandleMessages<MasterRestartMigrationItemRequest>,
        IHandleMessages<MasterBulkRestartMigrationItemsRequest>,
        IHandleMessages<RunningOverallMigrationsRequest>,
        IHandleMessages<MasterCreateDatabaseRequest>,
        IHandleMessages<MasterSaveOAuth2Box>,
        IHandleMessages<MasterSaveMicrosoftGraphDeviceFlowData>,
        IHandleMessages<ScheduleMigrationRequest>,
        IHandleMessages<CancelScheduleMigrationRequest>,
        IHandleMessages<GenerateReportProcessingMigrationRequest>,
        IHandleMessages<ExportMigrationHistoryCommand>,
        IHandleMessages<CheckExportMigrationHistoryStateMessage>,
        IHandleMessages<MigrationStateInfoExtendedRequest>,
        IHandleMessages<EnvironmentScanRequest>,
        IHandleMessages<StopEnvironmentScanRequest>,
        IHandleMessages<GetEnvironmentScanStatusRequest>,
        IHandleMessages<MasterSaveMicrosoftGraph>
    {
        /// <summary>
        /// Every handler delegates to this service, so any state behind the overlapping calls lives
        /// there, not in the handler. Fire-and-forget tasks from earlier messages may still be
        /// running on it when the next message arrives.
        /// </summary>
        private readonly IMasterMigrationService _masterMigrationService;
        /// <summary>
        /// Used only to reply to the sender of the message being handled; command handlers never
        /// reply.
        /// </summary>
        private readonly IBus _bus;
        public MasterHandler(IMasterMigrationService migrationService, IBus bus)
        {
            _masterMigrationService = migrationService;
            _bus = bus;
        }
        /// <summary>
        /// Static, so it is shared by all handler instances; it is also captured inside the task
        /// lambdas to record service exceptions.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("MasterHandler");

        public void Handle(StartMigrationRequest message)
        {
            // This overload passes LogLevel.Debug to the helper, as the stop and environment-scan
            // handlers do; the others use the helper's form without a level.
            Handle(logger, LogLevel.Debug, () =>
            {
                // Task.Run followed by Result blocks this thread until Start finishes. Because the
                // try/catch sits inside the task, a service exception becomes the value false
                // instead of an AggregateException thrown from Result.
                var answer = Task.Run(() =>
                {
                    try
                    {
                        return _masterMigrationService.Start(message);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method Start");
                        // A thrown exception and a start that returns false produce the same
                        // reply, so the sender cannot tell them apart.
                        return false;
                    }
                }).Result;
                // Reply runs on the handling thread after Result, so it still belongs to the
                // incoming message; a response is sent even when Start failed.
                _bus.Reply(new StartMigrationResponse() { Data = answer });
            }, "Start Migration", "Start Migration finished");
        }

        public void Handle(StopMigrationCommand message)
        {
            Handle(logger, LogLevel.Debug, () =>
            {
                // The task is not awaited: the helper's action ends as soon as Stop is queued.
                // Errors only reach the log, and no response is sent.
                Task.Run(() =>
                {
                    try
                    {
                        _masterMigrationService.Stop(message.ApplicationName);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method Stop");
                    }
                });
            }, "Stop Migration", "Stop Migration finished");
        }

        public void Handle(MigrationStateRequest message)
        {
            Handle(logger, () =>
            {
                var answer = Task.Run(() =>
                {
                    try
                    {
                        return _masterMigrationService.GetMigrationProcessState(message.ApplicationName);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method GetMigrationProcessState");
                        // If the service throws, the reply carries default(MigrationProcessState):
                        // null if that type is a reference type, or its zero value otherwise.
                        return default(MigrationProcessState);
                    }
                }).Result;
                _bus.Reply(new MigrationStateResponse() { Data = answer });
            }, "Retrieve Migration State", "Retrieve Migration State finished");
        }

        public void Handle(ConnectedServersRequest message)
        {
            Handle(logger, () =>
            {
                var answer = Task.Run(() =>
                {
                    try
                    {
                        return _masterMigrationService.GetConnectedServers();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"Error Calling method GetConnectedServers");
                        // On failure the response is still sent, with Data set to null, so
                        // receivers must handle a null server list.
                        return null;
                    }
                }).Result;

                _bus.Reply(new ConnectedServersResponse() { Data = answer });
            }, "Get Connected Servers Info", "Get Connected Servers Info finished");
        }

        public void Handle(MasterStopMigrationItemRequest message)
        {
            Handle(logger, () =>
            {
                // Fire-and-forget like the Stop handler: the item is passed unchanged, and the
                // outcome is known only through the log.
                Task.Run(() =>
                {
                    try
                    {
                        _masterMigrationService.StopMigrateItem(message.Item);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error Calling method StopMigrateItem");
                    }
                });
            }, "Stop Migrate Item", "Stop Migrate Item finished");
        }

        public void Handle(MasterRestartMigrationItemRequest message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Same pattern as stopping an item; the whole Item object goes to the
                        // service, not an identifier taken from it.
                        _masterMigrationService.RestartMigrateItem(message.Item);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error Calling method RestartMigrateItem");
                    }
                });
            }, "Restart Migrate Item", "Restart Migrate Item finished");
        }

        public void Handle(MasterBulkRestartMigrationItemsRequest message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // The whole Items collection is handed over in one call, so how a failure
                        // partway through the items is handled is decided inside the service.
                        _masterMigrationService.BulkRestartMigrationItems(message.Items);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error Calling method BulkRestartMigrationItems");
                    }
                });
            }, "Bulk Restart Migration Items", "Bulk Restart Migration Items finished");
        }

        public void Handle(RunningOverallMigrationsRequest message)
        {
            Handle(logger, () =>
            {
                var answer = Task.Run(() =>
                {
                    try
                    {
                        return _masterMigrationService.GetRunningOverallMigrations();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"Error Calling method GetRunningOverallMigrations");
                        // Null replaces the result when the service throws, and the reply below is
                        // still sent.
                        return null;
                    }
                }).Result;
                _bus.Reply(new RunningOverallMigrationsResponse() { Data = answer });
            }, "Get Overall Running Migrations", "Get Overall Running Migrations finished");
        }

        public void Handle(MigrationProcessStateInfoRequest message)
        {
            Handle(logger, () =>
            {
                var answer = Task.Run(() =>
                {
                    try
                    {
                        return _masterMigrationService.GetMigrationProcessStateInfo(message.ApplicationName);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method GetMigrationProcessStateInfo");
                        // As with the other query handlers, the caller receives a response with
                        // null Data rather than an error.
                        return null;
                    }
                }).Result;
                _bus.Reply(new MigrationProcessStateInfoResponse() { Data = answer });
            }, "Retrieve Running Migration Information", "Retrieve Running Migration Information finished");
        }

        public void Handle(MasterCreateDatabaseRequest message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Argument order here is ConfigurationId, CustomerId, IsRequestForDesktop,
                        // while OAuth2Save below takes CustomerId first; keep that in mind when
                        // editing either call.
                        _masterMigrationService.CreateDatabase(message.ConfigurationId, message.CustomerId, message.IsRequestForDesktop);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"Error Calling method CreateDatabase");
                    }
                });
            }, "Create Database", "Create Database finished");
        }

        public void Handle(MasterSaveOAuth2Box message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Customer, configuration, admin email and the raw Json text are passed
                        // through unchanged; this handler does no parsing or validation.
                        _masterMigrationService.OAuth2Save(message.CustomerId, message.ConfigurationId, message.AdminEmail, message.Json);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method OAuth2Save");
                    }
                });
            }, "Save OAuth2BoxJson", "Save OAuth2BoxJson finished");
        }

        /// <summary>
        /// Uses the same start and finish texts as the MasterSaveOAuth2Box handler, so log entries
        /// from the two message types look identical.
        /// </summary>
        public void Handle(MasterSaveMicrosoftGraph message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Named arguments spell out which message field feeds each parameter.
                        _masterMigrationService.MicrosoftGraphTokenOAuth2Save(
                            customerId: message.CustomerId,
                            configurationId: message.ConfigurationId,
                            tokenIdentifier: message.TokenIdentifier,
                            json: message.Json);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method MicrosoftGraphTokenOAuth2Save");
                    }
                });
            }, "Save OAuth2BoxJson", "Save OAuth2BoxJson finished");
        }

        public void Handle(MasterSaveMicrosoftGraphDeviceFlowData message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Only the configuration id and Json are sent; unlike the token save
                        // above, no customer id is involved.
                        _masterMigrationService.MicrosoftGraphDeviceFlowDataSave(
                            configurationId: message.ConfigurationId,
                            json: message.Json);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method MicrosoftGraphDeviceFlowDataSave");
                    }
                });
            }, "Save MicrosoftGraphDeviceFlowData", "Save MicrosoftGraphDeviceFlowData finished");
        }

        public void Handle(ScheduleMigrationRequest message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Queued without waiting, so the helper's finished text does not mean the
                        // schedule has been stored.
                        _masterMigrationService.ScheduleMigration(message.ConfigurationId);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error Calling method ScheduleMigration");
                    }
                });
            }, "Schedule Migration", "Schedule Migration finished");
        }

        public void Handle(CancelScheduleMigrationRequest message)
        {
            Handle(logger, () =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        // ScheduleType is passed ahead of ConfigurationId; the method name is
                        // spelled as the service declares it.
                        _masterMigrationService.CancelScheduleMigation(message.ScheduleType, message.ConfigurationId);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error Calling method CancelScheduleMigation");
                    }
                });
            }, "Cancel Schedule Migration", "Cancel Schedule Migration finished");
        }

        public void Handle(GenerateReportProcessingMigrationRequest message)
        {
            Handle(logger, () =>
            {
                // Runs synchronously on the handling thread, with no task and no try/catch. The
                // helper's action therefore lasts until the report call returns, and any exception
                // leaves the lambda into the helper. No reply is sent.
                _masterMigrationService.GenerateReportProcessingMigration(message.ConfigurationId, message.MigrationItemId);

            }, "Generate migration comparison report", "Generate migration comparison report finished");
        }

        public void Handle(ExportMigrationHistoryCommand command)
        {
            Handle(logger, () =>
            {
                // Also synchronous and unguarded: the whole command object goes to the service,
                // and progress is read later through the state-check message handled below.
                _masterMigrationService.ExportMigrationHistoryFromRedisToSqlite(command);

            }, "Export Migration History", "Export Migration History finished");
        }

        public void Handle(CheckExportMigrationHistoryStateMessage message)
        {
            Handle(logger, () =>
            {
                var answer = Task.Run(() =>
                {
                    try
                    {
                        // Takes no argument from the message, so the state returned is whatever
                        // the service currently holds for the export, whoever started it.
                        return _masterMigrationService.CheckExportMigrationHistoryState();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error Calling method CheckExportMigrationHistoryState");
                        // A failure yields default(ExportMigrationHistoryFromRedisToSqliteState)
                        // in the reply instead of a thrown error.
                        return default(ExportMigrationHistoryFromRedisToSqliteState);
                    }
                }).Result;
                _bus.Reply(new CheckExportMigrationHistoryStateResponse { Data = answer });
            }, "Check Export Migration History State", "Check Export Migration History State finished");
        }

        public void Handle(MigrationStateInfoExtendedRequest message)
        {
            Handle(logger, () =>
            {
                var answer = Task.Run(() =>
                {
                    try
                    {
                        // The same request shape as MigrationProcessStateInfoRequest, keyed by
                        // ApplicationName, but it calls the extended service method and replies
                        // with its own response type.
                        return _masterMigrationService.GetMigrationProcessStateInfoExtended(message.ApplicationName);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error calling method GetMigrationProcessStateInfoExtended");
                        return null;
                    }
                }).Result;
                _bus.Reply(new MigrationStateInfoExtendedResponse() { Data = answer });
            }, "Retrieve Running Migration Information v2", "Retrieve Running Migration Information v2 finished");
        }
        public void Handle(EnvironmentScanRequest message)
        {
            Handle(logger, LogLevel.Debug, () =>
            {
                // Unlike the other fire-and-forget handlers there is no try/catch inside the task.
                // An exception from StartEnvironmentScan stays on the discarded task and is not
                // logged by this handler.
                Task.Run(() =>
                {
                    // The whole request message is passed to the service, not selected fields.
                    _masterMigrationService.StartEnvironmentScan(message);
                });
            }, "Start Environment Scan", "Start Environment Scan finished");
        }

        public void Handle(StopEnvironmentScanRequest message)
        {
            Handle(logger, LogLevel.Debug, () =>
            {
                Task.Run(() =>
                {
                    // Likewise has no try/catch inside the task, so failures are not written to
                    // this handler's log.
                    _masterMigrationService.StopEnvironmentScan(message.ConfigurationId);
                });
            }, "Stop Environmen Scan", "Stop Environmen Scan finished");
        }

        public void Handle(GetEnvironmentScanStatusRequest message)
        {
            Handle(logger, () =>
            {
                var status = Task.Run(() =>
                {
                    try
                    {
                        // Takes nothing from the message: the status comes from the service's
                        // current scan state.
                        return _masterMigrationService.GetEnvironmentScanStatus();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"Error retrieving Environment Scan status");
                        // On failure an empty status model is returned rather than null, so the
                        // reply's Data is never null on this path.
                        return new EnvironmentMigrationScanStatusModel();
                    }
                }).Result;
                // Always replies, whether the status came from the service or from the empty
                // fallback model.
                _bus.Reply(new EnvironmentScanStatusResponse() { Data = status });
            }, "Retrieve Environment Scan Status", "Retrieve Environment Scan Status finished");
        }
    }
}
