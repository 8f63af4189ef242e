using PoweredBy.DataAccess.Repositories.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
namespace PoweredBy.FolderExplorerService
{
    using System;

    using PoweredBy.Common.StorageLocationManager;
    using PoweredBy.DataAccess;
    using PoweredBy.DataAccess.Repositories;
    using PoweredBy.Domain.ConfigurationManagment;

    /// <summary>
    /// Contains every dependency that a service needs in order to validate a request.
    /// Update this class when adding new dependencies.
    /// </summary>
    public class FolderExplorerDependencies : IFolderExplorerDependencies
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderExplorerDependencies"/> class.
        /// </summary>
        /// <param name="storageLocationManager">Instance of <see cref="IStorageLocationManager"/>.</param>
        /// <param name="connectionFactory">Instance of <see cref="IConnectionFactory"/>.</param>
        /// <param name="configurationRepository">
        /// Instance of <see cref="IConfigurationRepository"/>.
        /// </param>
        /// <param name="configurationFilesManager">
        /// Instance of <see cref="IConfigurationFilesManager"/>.
        /// </param>
        /// <param name="migrationItemRepository">
        /// Instance of <see cref="IMigrationItemRepository"/>.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Throws when some required argument is null.
        /// </exception>
        public FolderExplorerDependencies(
            IStorageLocationManager storageLocationManager,
            IConnectionFactory connectionFactory,
            IConfigurationRepository configurationRepository,
            IConfigurationFilesManager configurationFilesManager,
            IMigrationItemRepository migrationItemRepository)
        {
            // Each argument is checked in parameter order, so when several are null the exception
            // names the first of them.
            if (storageLocationManager == null)
            {
                throw new ArgumentNullException(nameof(storageLocationManager));
            }

            if (connectionFactory == null)
            {
                throw new ArgumentNullException(nameof(connectionFactory));
            }

            if (configurationRepository == null)
            {
                throw new ArgumentNullException(nameof(configurationRepository));
            }

            if (configurationFilesManager == null)
            {
                throw new ArgumentNullException(nameof(configurationFilesManager));
            }

            // The migration item repository is the one dependency that this service's own
            // interface adds on top of the shared base and common dependency sets.
            if (migrationItemRepository == null)
            {
                throw new ArgumentNullException(nameof(migrationItemRepository));
            }

            // Every argument has been checked above, so each property starts non-null; the public
            // setters can still replace a value with null afterwards.
            this.StorageLocationManager = storageLocationManager;
            this.ConnectionFactory = connectionFactory;
            this.ConfigurationRepository = configurationRepository;
            this.ConfigurationFilesManager = configurationFilesManager;
            this.MigrationItemRepository = migrationItemRepository;
        }

        /// <summary>
        /// Gets an instance of <see cref="IStorageLocationManager"/>.
        /// </summary>
        public IStorageLocationManager StorageLocationManager { get; set; }
        
        /// <summary>
        /// Gets an instance of <see cref="IConnectionFactory"/>.
        /// </summary>
        public IConnectionFactory ConnectionFactory { get; set; }

        /// <summary>
        /// Gets an instance of <see cref="IConfigurationRepository"/>.
        /// </summary>
        public IConfigurationRepository ConfigurationRepository { get; set; }

        /// <summary>
        /// Gets an instance of <see cref="IConfigurationFilesManager"/>.
        /// </summary>
        public IConfigurationFilesManager ConfigurationFilesManager { get; set; }

        /// <summary>
        /// Gets an instance of <see cref="IMigrationItemRepository"/>.
        /// </summary>
        public IMigrationItemRepository MigrationItemRepository { get; set; }
    }
}
