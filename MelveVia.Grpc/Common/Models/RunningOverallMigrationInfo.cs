using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A migration that is running or queued, with its queued items.
    /// </summary>
    public class RunningOverallMigrationInfo
    {
        public Guid ProjectId { get; set; }
        public string Domain { get; set; }
        public string Id { get; set; }
        public int CountQueuedMigrationItems { get; set; }
    }
}
