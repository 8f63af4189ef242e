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
        /// <summary>
        /// Drops what is held in memory for the configuration and takes up its stored schedule
        /// again, if it still has one (the store is left as it is).
        /// </summary>
        void Reload(Guid configurationId);

        void Init();
    }
}
