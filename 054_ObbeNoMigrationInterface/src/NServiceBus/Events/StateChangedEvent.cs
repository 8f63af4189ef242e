/*
 * Event reporting one item's result status within a migration. SlaveId is filled from the
 * publisher's slave name. FailedOnStart defaults to false.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using global::NServiceBus;

    public class StateChangedEvent : IEvent
    {
        public StateChangedEvent()
        {
        }

        public string SlaveId { get; set; }
        public string MigrationId { get; set; }
        public string ItemId { get; set; }
        public MelveVia.Grpc.Common.Models.Enums.ResultStatus ResultStatus { get; set; }

        public bool FailedOnStart { get; set; }
    }
}
