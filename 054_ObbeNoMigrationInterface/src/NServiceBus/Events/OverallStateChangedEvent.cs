/*
 * Event reporting a migration's overall process state, built and published by
 * EventsPublisher.PublishOverallStateChanged.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using global::NServiceBus;
    using PoweredBy.Common.Models;

    public class OverallStateChangedEvent : IEvent
    {
        public OverallStateChangedEvent()
        {
        }

        public string MigrationId { get; set; }
        public MigrationProcessState State { get; set; }
    }
}
