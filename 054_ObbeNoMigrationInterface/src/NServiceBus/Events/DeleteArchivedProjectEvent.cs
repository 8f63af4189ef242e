using NServiceBus;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    /// <summary>
    /// Event asking for deletion of an archived project on behalf of the given user and customer.
    /// </summary>
    public class DeleteArchivedProjectEvent : IEvent
    {
        public Guid ProjectId { get; set; }
        public Guid UserId { get; set; }
        public Guid CustomerId { get; set; }
    }
}
