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
    }
}
