/*
 * Extends ExchangeNewVersionExport with two strings for the selected provider and platform, stored
 * under keys ending in Export.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class HostedExchangeExport : ExchangeNewVersionExport
    {
        [ConfigurationMap("ExchangeWsSelectedProviderExport")]
        public string SelectedProvider { get; set; }

        [ConfigurationMap("ExchangeWsSelectedPlatformExport")]
        public string SelectedPlatform { get; set; }
    }
}
