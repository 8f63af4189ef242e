/*
 * Holds the two repositories given at construction and, for each CreateLogProvider call, builds a
 * new LogProvider. Each provider pairs those repositories with the caller's storage location
 * manager and log settings.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;

namespace PoweredBy.ResultsProvider
{
    public class LogProviderFactory : ILogProviderFactory
    {
        #region Properties

        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMigrationProcessInternalRepository _migrationProcessInternalRepository;

        #endregion Properties

        #region Construction

        public LogProviderFactory(IConfigurationRepository configurationRepository,
            IMigrationProcessInternalRepository migrationProcessInternalRepository)
        {
            // Null repositories are rejected here, once, so every provider created later receives
            // the same non-null instances.
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(Resources.ErrorMessages.ConfigurationRepositoryIsRequiredErrorMessage);
            _migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(Resources.ErrorMessages.MigrationProcessInternalRepositoryIsRequiredErrorMessage);
        }

        #endregion Construction

        /// <summary>
        /// The defaults leave configurationName null, so a Configuration log type must pass a name
        /// or the LogProvider constructor throws ArgumentException. The other optional values are
        /// forwarded unchanged, in the same order.
        /// </summary>
        public ILogProvider CreateLogProvider(IStorageLocationManager locationManager,
            LogType type, string applicationName, Guid customerId = default,
            string configurationId = null, string configurationName = null, string exportUserName = null,
            bool parallelMigrationMode = false, ParallelMigrationType parallelMigrationType = default)
        {
            ThrowIf.Argument.IsNull(locationManager, nameof(locationManager));

            return new LogProvider(locationManager, _configurationRepository,
                _migrationProcessInternalRepository, type, applicationName, customerId, configurationId, configurationName,
                exportUserName, parallelMigrationMode, parallelMigrationType);
        }
    }
}
