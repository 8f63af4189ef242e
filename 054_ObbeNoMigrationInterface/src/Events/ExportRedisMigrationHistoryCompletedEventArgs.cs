/*
 * Carries the state reported when the export of migration history from Redis to SQLite completes.
 * State can still be set after construction.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationInterface.Events
{
    public class ExportRedisMigrationHistoryCompletedEventArgs:EventArgs
    {
        public ExportMigrationHistoryFromRedisToSqliteState State { get; set; }

        public ExportRedisMigrationHistoryCompletedEventArgs(ExportMigrationHistoryFromRedisToSqliteState state)
        {
            State = state;
        }
    }
}
