/*
 * Holds the Gmail export account name and password; each property carries a ConfigurationMap
 * attribute given its own property name.
 */
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ConsumerGmailExport
    {
        [ConfigurationMap(nameof(ConsumerGmailName))]
        public string ConsumerGmailName { get; set; }
        [ConfigurationMap(nameof(ConsumerGmailPassword))]
        public string ConsumerGmailPassword { get; set; }
    }
}
