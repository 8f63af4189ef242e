using mireza.Common;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Names of the Vault semaphores kept in the platform's PostgreSQL table vault_semaphore: one
    /// for the matter requests and one for the export requests of a service account, named as the
    /// SQL Server, Redis and wait-handle managers name theirs.
    /// </summary>
    public static class VaultSemaphoreManagerPostgreSql
    {
        /// <summary>
        /// serviceAccountId is the export service account's address; it is hashed (SHA-1) as the
        /// other managers hash it.
        /// </summary>
        public static (string maintenanceLockName, string backupLockName) BuildLockNames(string serviceAccountId)
        {
            string accountKey = (serviceAccountId ?? string.Empty).SHA1();
            return ("MIGRATION_MATTER_SEMAPHORE_" + accountKey, "MIGRATION_EXPORT_SEMAPHORE_" + accountKey);
        }
    }
}
