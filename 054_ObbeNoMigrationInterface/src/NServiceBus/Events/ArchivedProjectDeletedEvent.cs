/*
 * Event payload holding only the Guid of the archived project that was deleted.
 */
using System;

namespace MelveVia.Grpc.Common.Models.Events
{
    public class ArchivedProjectDeletedEvent
    {
        public Guid ProjectId { get; set; }
    }
}
