/*
 * Event data naming the configuration and customer of a migration to schedule, both filled through
 * setters.
 */
using System;

namespace PoweredBy.MasterService.Events
{
    public class ScheduleMigrationEventArgs : EventArgs
    {
        public ScheduleMigrationEventArgs()
        {
        }

        public Guid ConfigurationId { get; set; }

        public Guid CustomerId { get; set; }
    }
}
