using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Where an import of migration items stands.
    /// </summary>
    public class ImportMigrationItemsStatus
    {
        public Guid ConfigurationId { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>Set once the import has finished, whatever its outcome.</summary>
        public bool Completed { get; set; }
        /// <summary>The finished import's outcome.</summary>
        public Status Status { get; set; }
    }
}
