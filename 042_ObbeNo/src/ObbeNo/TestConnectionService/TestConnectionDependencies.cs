/*
 * Bundles the repositories, managers and utilities that test connections need into one object,
 * which the factory hands to every tester it creates. The constructor takes each service once and
 * exposes it through a property with no public setter, so a tester takes a single parameter and
 * reads whichever services it needs.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Migration.Core.OAuth.MicrosoftGraph;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.ExchangeWS.PowerShell;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService
{
    public class TestConnectionDependencies : ITestConnectionDependencies
    {
        /// <summary>
        /// Every argument is required: a null one throws ArgumentNullException naming that
        /// parameter, so a missing service fails here at construction, not when a tester first uses
        /// it. The assignments run in a different order from the parameters, which has no effect
        /// because each check stands alone.
        /// </summary>
        public TestConnectionDependencies(
            IPlatformConnectionRepository platformConnectionRepository,
            IConfigurationRepository configurationRepository,
            ILocalizationProvider localizationProvider,
            IStorageLocationManager storageLocationManager,
            IConfigurationFilesManager configurationFilesManager,
            IProjectRepository projectRepository,
            IMigrationItemRepository migrationItemRepository,
            IExchangePowershellUtil exchangePowershellUtil,
            ILicenseManager licenseManager,
            IMigrationUtil migrationUtil,
            IMicrosoftGraphTokenProvider microsoftGraphTokenProvider,
            IConnectionFactory connectionFactory,
            IRepositoryFactory repositoryFactory)
        {
            this.PlatformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            this.ConfigurationFilesManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            this.ConfigurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.LocalizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            this.StorageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            this.ProjectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            this.MigrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            this.ExchangePowershellUtil = exchangePowershellUtil ?? throw new ArgumentNullException(nameof(exchangePowershellUtil));
            this.LicenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            this.MigrationUtil = migrationUtil ?? throw new ArgumentNullException(nameof(migrationUtil));
            this.MicrosoftGraphTokenProvider = microsoftGraphTokenProvider ?? throw new ArgumentNullException(nameof(microsoftGraphTokenProvider));
            this.ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this.RepositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        }

        /// <summary>
        /// Properties with a private setter can be changed only inside this class, and the shown
        /// code sets them only in the constructor.
        /// </summary>
        public IPlatformConnectionRepository PlatformConnectionRepository { get; private set; }

        public IConfigurationRepository ConfigurationRepository { get; private set; }

        public ILocalizationProvider LocalizationProvider { get; private set; }

        public IStorageLocationManager StorageLocationManager { get; private set; }

        public IConfigurationFilesManager ConfigurationFilesManager { get; private set; }
        /// <summary>
        /// Get-only: assigned once in the constructor and fixed for the object's lifetime.
        /// </summary>
        public IProjectRepository ProjectRepository { get; }
        public IMigrationItemRepository MigrationItemRepository { get; }

        /// <summary>
        /// Exposed the same way as the repositories; this class calls none of these services
        /// itself.
        /// </summary>
        public IExchangePowershellUtil ExchangePowershellUtil { get; }
        public ILicenseManager LicenseManager { get; }
        public IMigrationUtil MigrationUtil { get; }
        /// <summary>
        /// Unlike its get-only neighbours this keeps a private setter, though it too is assigned
        /// only in the constructor.
        /// </summary>
        public IMicrosoftGraphTokenProvider MicrosoftGraphTokenProvider { get; private set; }
        /// <summary>
        /// Held as factories, not as ready instances; what they create is decided by their
        /// implementations, not here.
        /// </summary>
        public IConnectionFactory ConnectionFactory { get; }
        public IRepositoryFactory RepositoryFactory { get; }
    }
}
