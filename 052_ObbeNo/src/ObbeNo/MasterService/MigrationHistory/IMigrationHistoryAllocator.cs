/*
 * Moves migration history between Redis and SQLite: loads it into Redis for a configuration and
 * id, clears it there, and exports it to SQLite, optionally narrowed by project, import domain or
 * item ids. MigrationStarted and MigrationCompleted mark a migration's span, and IRestorable saves
 * state as a string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;

namespace PoweredBy.MasterService.MigrationHistory
{
    public interface IMigrationHistoryAllocator : IRestorable
    {
        Task LoadMigrationHistoryToRedisAsync(Configuration configuration, string id,
            CancellationTokenSource cancellationToken);
        void ClearMigrationHistoryInRedis(Configuration configuration, string id);
        void ExportMigrationHistoryFromRedisToSqlite(Guid? projectId, string importDomain = null, List<string> idItems = null);
        void MigrationStarted(string domainName, string migrationId);
        void MigrationCompleted(string migrationId);
    }
}
