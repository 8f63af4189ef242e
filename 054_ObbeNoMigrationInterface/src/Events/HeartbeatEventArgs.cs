/*
 * Snapshots a HeartbeatEvent bus message into event args for SlaveHeartbeatRaised. Handlers can
 * then read the slave's host, name, session, capacity, version, primary flag, pending operation
 * and per-key processing state without depending on the bus message type.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.Events
{
    public class HeartbeatEventArgs : EventArgs
    {
        public HeartbeatEventArgs(HeartbeatEvent message)
        {
            HostName = message.HostName;
            SlaveName = message.SlaveName;
            Timestamp = message.Timestamp;
            MaxUsers = message.MaxUsers;
            State = message.State;
            SessionId = message.SessionId;
            Version = message.Version;
            IsPrimary = message.IsPrimary;
            PendingOperation = message.PendingOperation;
        }

        /// <summary>
        /// SessionId, State, Version, IsPrimary and PendingOperation have setters. The slave name,
        /// host name, timestamp and max users are fixed at construction.
        /// </summary>
        public Guid SessionId { get; set; }
        public string SlaveName { get; }
        public string HostName { get; }
        public DateTime Timestamp { get; }
        public int MaxUsers { get; }
        /// <summary>
        /// Keyed by string, each entry listing SecondaryServiceProcessingItem values reported by the slave.
        /// </summary>
        public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; }
        public string Version { get; set; }
        public bool IsPrimary { get; set; }
        public PendingOperation PendingOperation { get; set; }
    }
}
