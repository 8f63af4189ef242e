using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Gets or sets the consumer gmail export authorisation.
    /// </summary>
    /// <value>
    /// The consumer gmail export authorisation.
    /// </value>
    public class ConsumerGmailExport
    {
        /// <summary>
        /// Gets or sets the consumer gmail export user name.
        /// </summary>
        /// <value>
        /// The consumer gmail export user name.
        /// </value>
        [ConfigurationMap("ConsumerGmailName")]
        public string ConsumerGmailName { get; set; }

        /// <summary>
        /// Gets or sets the consumer gmail export password.
        /// </summary>
        /// <value>
        /// The consumer gmail export password.
        /// </value>
        [ConfigurationMap("ConsumerGmailPassword")]
        public string ConsumerGmailPassword { get; set; }
    }

    /// <summary>
    /// Gets or sets the consumer gmail authorisation.
    /// </summary>
    /// <value>
    /// The consumer gmail authorisation.
    /// </value>
    public class ConsumerGmailExportAdvanced
    { }
}
