/*
 * Periodic slave heartbeat event. EventsPublisher overwrites SlaveName and Timestamp and fills an
 * empty HostName before publishing. State maps string keys to lists of processing items, and
 * EventsHandler hands the whole event to HeartbeatEventArgs.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using System;
    using System.Collections.Generic;
    using global::NServiceBus;
    using Common.Models;
    using Models;

    public class HeartbeatEvent : IEvent
    {
        public HeartbeatEvent()
        {
        }

        public string SlaveName { get; set; }

        public string HostName { get; set; }

        public DateTime Timestamp { get; set; }

        public int MaxUsers { get; set; }

        public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; }

        public Guid SessionId { get; set; }

        public string Version { get; set; }

        public bool IsPrimary { get; set; }

        public PendingOperation PendingOperation { get; set; }
    }
}
