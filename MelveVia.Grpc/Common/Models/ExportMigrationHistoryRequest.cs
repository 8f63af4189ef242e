using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Asks the primary to copy the migration history of a project from Redis to SQLite.
    /// </summary>
    public class ExportMigrationHistoryRequest
    {
        public Guid CustomerId { get; set; }
        public Guid ProjectId { get; set; }
        public string ImportDomain { get; set; }
        public List<string> IdItems { get; set; }
        public string Customer { get; set; }
    }
}
