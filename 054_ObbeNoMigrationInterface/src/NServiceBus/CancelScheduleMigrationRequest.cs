/*
 * Bus command naming a configuration by Guid and the schedule type to cancel for it.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using System;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CancelScheduleMigrationRequest : ICommand
    {
        public Guid ConfigurationId { get; set; }
        public ScheduleType ScheduleType { get; set; }
    }

}
