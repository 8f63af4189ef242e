using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    /// <summary>
    /// Adds provider and platform choices to the Exchange export settings it inherits.
    /// </summary>
    public class HostedExchangeExport : ExchangeNewVersionExport
    {
        /// <summary>
        /// Gets or sets the selected provider.
        /// </summary>
        /// <value>The selected provider.</value>
        [ConfigurationMap( "ExchangeWsSelectedProviderExport" )]
        public string? SelectedProvider { get; set; }
        /// <summary>
        /// Gets or sets the name of the selected platform.
        /// </summary>
        /// <value>The name of the selected platform.</value>
        [ConfigurationMap( "ExchangeWsSelectedPlatformExport" )]
        public string? SelectedPlatform { get; set; }
    }
}
