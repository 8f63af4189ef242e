/*
 * Event payload naming the archived project to delete and the user and customer behind it.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class DeleteArchivedProjectEvent
    {
        public Guid ProjectId { get; set; }
        public Guid UserId { get; set; }
        public Guid CustomerId { get; set; }
    }
}
