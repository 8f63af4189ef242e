using NServiceBus;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    /// <summary>
    /// Published once an archived project has been deleted.
    /// </summary>
    public class ArchivedProjectDeletedEvent : IEvent
    {
        public Guid ProjectId { get; set; }
    }
}
