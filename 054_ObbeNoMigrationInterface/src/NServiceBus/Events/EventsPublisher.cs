/*
 * Publishes migration events and commands on the message bus through an IBusWrapper that pairs the
 * bus with a retry executer. Each public method runs its publish inside SafeActionUtil.Execute.
 * The slave name is computed once in the constructor and stamped on slave-scoped messages: state
 * changes, migration stops, heartbeats and slave stops. The other methods either build a message
 * from their arguments or forward the caller's message object unchanged.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using System;
    using NLog;
    using global::NServiceBus;
    using PoweredBy.Common.Models;
    using PoweredBy.Common.Utils;
    using PoweredBy.MigrationInterface.Events;
    using PoweredBy.MigrationInterface.Models;
    using PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness;

    public class EventsPublisher : IEventsPublisher
    {
        /// <summary>
        /// All publishes go through this wrapper rather than the raw IBus, so they pass through the
        /// retry executer given to the constructor.
        /// </summary>
        readonly IBusWrapper m_bus;
        readonly string m_slaveName;

        public EventsPublisher(IBus bus, mireza.Common.IRetryExecuter retryExecuter)
        {
            m_bus = new IBusWrapper(bus, retryExecuter);
            // Built once from the configured endpoint and the machine name, for example endpoint
            // "Worker" on machine "HOST1" gives "Worker_HOST1". A later change to the
            // configuration is not picked up by this instance.
            m_slaveName = string.Format("{0}_{1}", ServiceBusConfiguration.GetConfiguration().Endpoint, Environment.MachineName); 
        }

        public void PublishOverallStateChanged(string migrationId, MigrationProcessState state)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(new OverallStateChangedEvent { MigrationId = migrationId, State = state }));
        }

        public void PublishStateChanged(string migrationId, string itemId, MelveVia.Grpc.Common.Models.Enums.ResultStatus resultStatus, bool failedOnStart = false)
        {
            // The event carries this publisher's slave name as SlaveId. FailedOnStart is false
            // unless the caller passes true.
            SafeActionUtil.Execute(() => m_bus.Publish(new StateChangedEvent { SlaveId = m_slaveName, MigrationId = migrationId, ItemId = itemId, ResultStatus = resultStatus, FailedOnStart = failedOnStart }));
        }

        public void PublishSlaveMigrationStopped(string migrationId)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(new SlaveMigrationStoppedEvent { SlaveId = m_slaveName, MigrationId = migrationId }));
        }

        public void PublishSlaveHeartbeat(HeartbeatEvent heartbeatEvent)
        {
            SafeActionUtil.Execute(() =>
            {
                // The caller's heartbeat object is modified in place. SlaveName and Timestamp are
                // always overwritten, and HostName is replaced by the slave name only when it is
                // null or empty.
                heartbeatEvent.SlaveName = m_slaveName;
                heartbeatEvent.Timestamp = DateTime.UtcNow;
                if (string.IsNullOrEmpty(heartbeatEvent.HostName))
                    heartbeatEvent.HostName = m_slaveName;
                m_bus.Publish(heartbeatEvent);
            });
        }

        public void PublishErrorMessage(ErrorMessageEvent messageEvent)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(messageEvent));
        }

        public void PublishNewNotification(NewNotificationEvent notification)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(notification));
        }

        public void PublishSlaveStoppedEvent()
        {
            // The timestamp is taken in UTC at publish time.
            SafeActionUtil.Execute(() => m_bus.Publish(new SlaveStoppedEvent { SlaveName = m_slaveName, Timestamp = DateTime.UtcNow }));
        }

        public void PublishSlavesUpdated()
        {
            // Passes a method group instead of a lambda, with the same effect as the other
            // methods.
            SafeActionUtil.Execute(PublishSlavesUpdatedCore);            
        }

        void PublishSlavesUpdatedCore()
        {
            m_bus.Publish(new SlavesUpdatedEvent());
        }

        public void PublishGenerateReportCompleted(GenerateReportCompletedEvent messageEvent)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(messageEvent));
        }

        public void PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState state)
        {
            // Wraps the bare state in a new event through the event's constructor.
            SafeActionUtil.Execute(() => m_bus.Publish(new ExportRedisMigrationHistoryCompletedEvent(state)));
        }

        public void PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedEvent messageEvent)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(messageEvent));
        }

        public void PublishStartPowerShellFunction(StartPowerShellFunction startFunction)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(startFunction));
        }

        public void PublishStopPowerShellFunction(StopPowerShellFunction stopFunction)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(stopFunction));
        }

        /// <summary>
        /// Despite the name, this only publishes the given event on the bus.
        /// </summary>
        public void DeleteArchivedProject(DeleteArchivedProjectEvent deleteArchivedProjectEvent)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(deleteArchivedProjectEvent));
        }

        public void PublishArchivedProjectDeleted(ArchivedProjectDeletedEvent archivedProjectDeletedEvent)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(archivedProjectDeletedEvent));
        }

        public void PublishStartMigrationReadinessScan(StartMigrationReadinessScan options)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(options));
        }

        public void PublishStopMigrationReadinessScan(StopMigrationReadinessScan options)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(options));
        }

        public void PublishPollingMigrationReadinessScan(PollingMigrationReadinessScan options)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(options));
        }

        public void PublishCompleteMigrationReadinessScan(CompleteMigrationReadinessScan options)
        {
            SafeActionUtil.Execute(() => m_bus.Publish(options));
        }
    }
}
