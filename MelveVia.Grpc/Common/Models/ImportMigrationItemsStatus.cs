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
    }
}
