using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A secondary migration service connected to the primary, as the portal lists it.
    /// </summary>
    public class ActiveSecondaryServiceData
    {
        public DateTime StartTime { get; set; }
        public string MachineName { get; set; }
        public DateTime LastMigrationStartTimeUtc { get; set; }
        public int RunningMigrationsCount { get; set; }
        public SecondaryServiceStatus Status { get; set; }
        public string Version { get; set; }
        public PendingOperation PendingOperation { get; set; }
        public string HostName { get; set; }
        public bool IsPrimary { get; set; }
        /// <summary>Worker processes the service is running now (an item may use more than one).</summary>
        public int ActiveProcessWorkers { get; set; }
    }
}
