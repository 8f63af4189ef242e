/*
 * Holds the Yahoo export account name and password; each property carries a ConfigurationMap
 * attribute given its own property name.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ConsumerYahooExport
    {
        [ConfigurationMap(nameof(ConsumerYahooName))]
        public string ConsumerYahooName { get; set; }
        [ConfigurationMap(nameof(ConsumerYahooPassword))]
        public string ConsumerYahooPassword { get; set; }
    }
}
