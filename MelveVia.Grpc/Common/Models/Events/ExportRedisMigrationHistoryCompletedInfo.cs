using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// The export of a migration history from Redis to SQLite has ended.
    /// </summary>
    public class ExportRedisMigrationHistoryCompletedInfo
    {
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
        public ExportMigrationHistoryFromRedisToSqliteState State { get; set; }
    }
}
