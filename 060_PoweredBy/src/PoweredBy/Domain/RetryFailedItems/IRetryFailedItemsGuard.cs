/*
 * Decides whether failed items may be retried, for the whole migration with a denial reason
 * returned through the out parameter, or for one user by migration state and parallel type.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;

namespace PoweredBy.Domain.RetryFailedItems
{
    public interface IRetryFailedItemsGuard
    {
        bool CanRetryMigration(out RetryFailedItemsGuard.MigrationRetryDenialReason denialReason);

        bool CanRetryUser(
            string userId,
            MigrationState userMigrationState,
            ParallelMigrationType parallelMigrationType = default);
    }
}
