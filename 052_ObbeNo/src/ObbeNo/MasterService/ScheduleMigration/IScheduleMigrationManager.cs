using System;
using PoweredBy.DataAccess.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.MasterService.ScheduleMigration
{
    /// <summary>
    /// Schedules and cancels migration runs by entry or configuration; Init prepares it for use.
    /// </summary>
    public interface IScheduleMigrationManager
    {
        void Schedule(MigrationSchedulingEntry entry);
        void Schedule(Guid configurationId);
        /// <summary>
        /// A cancel names both the kind of schedule and the configuration it belongs to.
        /// </summary>
        void Cancel(ScheduleType scheduleType, Guid configurationId);

        void Init();
    }
}
