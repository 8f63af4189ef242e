/*
 * Export settings for the newer Exchange connection, adding an autodiscovery URL, a migration
 * platform and a requested Exchange version to the members of BaseOfficeExchangeExport; the
 * advanced variant adds nothing to its base.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ExchangeNewVersionExport : BaseOfficeExchangeExport
    {
        [PoweredBy.Domain.Attributes.ConfigurationMap("ExchangeWsAutoDiscoveryUrlExport")]
        public string AutoDiscoveryUrl { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("MigrationPlatform")]
        public MigrationPlatformExport MigrationPlatformExport { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("ExchangeWsRequestVersionExport")]
        public ExchangeVersion SelectedExchangeVersion { get; set; }
        
    }

    public class ExchangeNewVersionExportAdvanced : BaseOfficeExchangeAdvancedExport
    {
    }
}
