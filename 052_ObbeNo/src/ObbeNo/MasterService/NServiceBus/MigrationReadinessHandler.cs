/*
 * Receives NServiceBus commands to start or stop a migration readiness scan and forwards each one
 * to the scan service. Both handlers route the call through the shared Handle helper inherited
 * from BaseNServiceBusHandle, passing this class's logger and two error strings. The service call
 * is wrapped in Task.Run, so the lambda given to the helper returns a Task once the work is
 * queued.
 */
namespace PoweredBy.MasterService.NServiceBus
{
    using System;
    using System.Threading.Tasks;
    using global::NServiceBus;
    using PoweredBy.MigrationInterface;
    using PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness;

    /// <summary>NServiceBus handler for Start/Stop scan projects.</summary>
    public class MigrationReadinessHandler : BaseNServiceBusHandle,
        IHandleMessages<StartMigrationReadinessScan>,
        IHandleMessages<StopMigrationReadinessScan>
    {
        private readonly IMigrationReadinessScanService m_migrationReadinessService;
        private readonly IBus m_bus;

        /// <summary>
        /// Both dependencies are required, and a null argument fails construction with
        /// ArgumentNullException.
        /// </summary>
        public MigrationReadinessHandler(IMigrationReadinessScanService migrationReadinessService, IBus bus)
        {
            m_migrationReadinessService = migrationReadinessService ?? throw new ArgumentNullException(nameof(migrationReadinessService));
            m_bus = bus ?? throw new ArgumentNullException(nameof(bus));
        }

        private static readonly NLog.Logger Log = NLog.LogManager.GetLogger(nameof(MigrationReadinessHandler));

        /// <summary>Start scan projects. Should not block.</summary>
        public void Handle(StartMigrationReadinessScan message)
        {
            // The async lambda awaits the Task returned by Start, so the Task from Task.Run
            // completes only when Start itself finishes.
            Handle(Log, () => Task.Run(async () => await m_migrationReadinessService.Start(message)), "Error Starting Move", "Failed to Start ScanProjectCommand");
        }

        /// <summary>Stop scan projects. Should not block.</summary>
        public void Handle(StopMigrationReadinessScan message)
        {
            Handle(Log, () => Task.Run(() => m_migrationReadinessService.Stop(message)), "Error Stopping Move", "Failed to Stop StopScanProject");
        }
    }
}
