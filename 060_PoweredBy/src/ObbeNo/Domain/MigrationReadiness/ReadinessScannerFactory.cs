/*
 * Creates ReadinessScanner instances per configuration, reusing the localization provider,
 * readiness repository and domain items collector factory injected once into this factory. Each
 * dependency is null-checked here, so scanners built later never receive a null one.
 */
using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.MigrationReadiness.DomainItems;
using PoweredBy.Localization;
using System;

namespace PoweredBy.Domain.MigrationReadiness
{
    public class ReadinessScannerFactory : IReadinessScannerFactory
    {
        private readonly ILocalizationProvider _localizationProvider;
        private readonly IMigrationReadinessRepository _migrationReadinessRepository;
        private readonly IDomainItemsCollectorFactory _domainItemsCollectorFactory;

        public ReadinessScannerFactory(ILocalizationProvider localizationProvider, IMigrationReadinessRepository migrationReadinessRepository, IDomainItemsCollectorFactory domainItemsCollectorFactory)
        {
            _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            _migrationReadinessRepository = migrationReadinessRepository ?? throw new ArgumentNullException(nameof(migrationReadinessRepository));
            _domainItemsCollectorFactory = domainItemsCollectorFactory ?? throw new ArgumentNullException(nameof(domainItemsCollectorFactory));
        }
        
        /// <summary>
        /// The id and configuration pass through unchanged. The scanner null-checks the
        /// configuration itself and computes its ResultsPath from the current UTC time when this
        /// call runs.
        /// </summary>
        public IReadinessScanner BuildReadinessScanner(Guid configurationId, Configuration configuration)
        {
            return new ReadinessScanner(configurationId, configuration, _localizationProvider, _migrationReadinessRepository, _domainItemsCollectorFactory);
        }
    }
}
