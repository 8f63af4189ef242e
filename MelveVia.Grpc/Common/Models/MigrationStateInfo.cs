using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The state of one migration as the primary reports it.
    /// </summary>
    public class MigrationStateInfo
    {
        public MigrationProcessState State { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? CompletedTime { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string MigrationId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        /// <summary>When the primary last saw activity of the migration (UTC); old entries are dropped by it.</summary>
        public DateTime LastDatetimeActivityUtc { get; set; }
        /// <summary>The error the migration stopped with, if any.</summary>
        public string Message { get; set; }
        public StopReason StopReason { get; set; }
        /// <summary>Id of the in-progress notification shown for the migration.</summary>
        public long InProgressNotificationId { get; set; }
        public string ConfigurationName { get; set; }
        /// <summary>The migration is being slowed down by the target's throttling.</summary>
        public bool IsThrottling { get; set; }

        /// <summary>A shallow copy, so callers cannot change the stored state.</summary>
        public object Clone() => MemberwiseClone();
    }
}
