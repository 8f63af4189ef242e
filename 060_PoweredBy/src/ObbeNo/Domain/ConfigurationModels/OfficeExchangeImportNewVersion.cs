/*
 * Import-side mirror of the Exchange export settings, with the same three added members under keys
 * that drop the Export suffix, the platform key instead ending in Import; the advanced class adds
 * nothing.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ExchangeNewVersionImport : BaseOfficeExchangeImport
    {
        [ConfigurationMap("ExchangeWsAutoDiscoveryUrl")]
        public string AutoDiscoveryUrl { get; set; }

        [ConfigurationMap("MigrationPlatformImport")]
        public MigrationPlatformImport MigrationPlatformImport { get; set; }

        [ConfigurationMap("ExchangeWsRequestVersion")]
        public ExchangeVersion SelectedExchangeVersion { get; set; }

    }

    public class ExchangeNewVersionImportAdvanced : BaseOfficeExchangeAdvancedImport
    {

    }
}
