using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// The state that a secondary service reports to the primary at each heartbeat.
    /// </summary>
    public class HeartbeatEventArgs : EventArgs
    {
        public string VmName { get; set; }
        public string HostName { get; set; }
        public int MaxUsers { get; set; }
        public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; }
        public Guid SessionId { get; set; }
        public string Version { get; set; }
        public bool IsPrimary { get; set; }
        public PendingOperation PendingOperation { get; set; }
        public string SlaveName { get; set; }
    }
}
