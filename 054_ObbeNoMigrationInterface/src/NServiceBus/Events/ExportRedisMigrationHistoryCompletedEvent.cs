/*
 * Bus event that carries a single export state value. EventsHandler passes only State on to the
 * subscriber, not the event itself.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using global::NServiceBus;
    using PoweredBy.Common.Models;

    public class ExportRedisMigrationHistoryCompletedEvent : IEvent
    {
        public ExportRedisMigrationHistoryCompletedEvent(ExportMigrationHistoryFromRedisToSqliteState state)
        {
            State = state;
        }

        public ExportMigrationHistoryFromRedisToSqliteState State { get; set; }
    }
}
