/*
 * Picks the semaphore manager that matches the configured datastore method: SQL Server, Redis,
 * named wait handles, or a manager with no semaphores for None. The configuration is passed to the
 * chosen manager's constructor. For the three backed methods that constructor builds both
 * semaphores straight away.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Factory to create semaphore manager for given configuration.
    /// </summary>
    public static class VaultSemaphoreManagerFactory
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(VaultSemaphoreManagerFactory));

        /// <summary>
        /// Creates semaphore manager for given configuration.
        /// </summary>
        /// <param name="configuration">Configuration for the semaphore manager.</param>
        /// <returns>Semaphore manager for given configuration.</returns>
        public static IVaultSemaphoreManager GetVaultSemaphoreManager(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _logger.Debug("GetVaultSemaphoreManager - {method}", configuration.GoogleVaultSemaphoreDatastoreMethod);

            switch (configuration.GoogleVaultSemaphoreDatastoreMethod)
            {
                case Core.Enums.GoogleVaultSemaphoreDatastoreMethod.SQLServer:
                    return new VaultSemaphoreManagerSQL(configuration);
                case Core.Enums.GoogleVaultSemaphoreDatastoreMethod.Redis:
                    return new VaultSemaphoreManagerRedis(configuration);
                case Core.Enums.GoogleVaultSemaphoreDatastoreMethod.WaitHandle:
                    return new VaultSemaphoreManagerWaitHandle(configuration);
                case Core.Enums.GoogleVaultSemaphoreDatastoreMethod.None:
                    return new VaultSemaphoreManagerNone(configuration);
                // Any enum value without a case here throws GoogleVaultExportException rather than
                // falling back to the None manager.
                default:
                    throw new GoogleVaultExportException("VaultSemaphoreManagerFactory does not have Semaphore manager for given configuration.");
            }
        }
    }
}
