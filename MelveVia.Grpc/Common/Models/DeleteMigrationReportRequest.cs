using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Deletes the report of an archived migration.
    /// </summary>
    public class DeleteMigrationReportRequest
    {
        public int ArchiveId { get; set; }
    }
}
