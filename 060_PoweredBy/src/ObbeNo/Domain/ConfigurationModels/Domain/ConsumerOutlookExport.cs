/*
 * Holds the Outlook export account name and password; each property carries a ConfigurationMap
 * attribute given its own property name.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ConsumerOutlookExport
    {
        [ConfigurationMap(nameof(ConsumerOutlookName))]
        public string ConsumerOutlookName { get; set; }

        [ConfigurationMap(nameof(ConsumerOutlookPassword))]
        public string ConsumerOutlookPassword { get; set; }
    }
}
