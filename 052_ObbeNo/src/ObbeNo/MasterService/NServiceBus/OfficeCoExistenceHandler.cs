/*
 * Receives NServiceBus start and stop commands for Office CoExistence and passes each message
 * unchanged to the injected IOfficeCoExistenceService. Each Handle overload goes through the
 * Handle helper inherited from BaseNServiceBusHandle, with this class's logger and a pair of error
 * strings. The service call runs inside Task.Run, so the lambda given to the helper returns a Task
 * instead of running the service call inline.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MasterService.NServiceBus
{
    using System;
    using System.Threading.Tasks;
    using global::NServiceBus;
    using PoweredBy.MasterService.CoExistence;
    using PoweredBy.MigrationInterface;

    /// <summary>Office CoExistence Handler.</summary>
    public class OfficeCoExistenceHandler : BaseNServiceBusHandle, IHandleMessages<StartOfficeCoExistence>,
        IHandleMessages<StopOfficeCoExistence>
    {
        private readonly IOfficeCoExistenceService m_officeCoExistenceService;

        /// <summary>OfficeCo Existence Handler.</summary>
        public OfficeCoExistenceHandler(IOfficeCoExistenceService officeCoExistenceService)
        {
            // A null service is rejected here, so the handlers below never dereference a null
            // field.
            this.m_officeCoExistenceService = officeCoExistenceService ?? throw new ArgumentNullException(nameof(officeCoExistenceService));
        }

        private static readonly NLog.Logger Log = NLog.LogManager.GetLogger(nameof(OfficeCoExistenceHandler));

        public void Handle(StartOfficeCoExistence message)
        {
            // Start returns void, so Task.Run runs it as an Action and the Task finishes when
            // Start returns.
            Handle(Log, () => Task.Run(() => this.m_officeCoExistenceService.Start(message)), "Start Connector Failed", "Failed to Start Office CoExistence");
        }

        /// <summary>
        /// Stop should stop the Office CoExistence connector.
        /// </summary>
        public void Handle(StopOfficeCoExistence message)
        {
            Handle(Log, () => Task.Run(() => this.m_officeCoExistenceService.Stop(message)), "Stop Connector Failed", "Failed to Stop Office CoExistence");
        }
    }
}
