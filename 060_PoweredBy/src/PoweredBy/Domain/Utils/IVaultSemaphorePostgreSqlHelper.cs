/*
 * Empties a lock table, or releases the locks held for one service account id.
 */
namespace PoweredBy.Domain.Utils
{
    public interface IVaultSemaphorePostgreSqlHelper
    {
        void TruncateLockTable();

        void ReleaseLocks(string serviceAccountId);
    }
}
