using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{

    /// <summary>
    /// Gets or sets the consumer outlook export authorisation.
    /// </summary>
    /// <value>
    /// The consumer outlook export authorisation.
    /// </value>
    public class ConsumerOutlookExport
    {
        /// <summary>
        /// Gets or sets the consumer outlook export user name.
        /// </summary>
        /// <value>
        /// The consumer outlook export user name.
        /// </value>
        [ConfigurationMap("ConsumerOutlookName")]
        public string ConsumerOutlookName { get; set; }

        /// <summary>
        /// Gets or sets the consumer outlook export password.
        /// </summary>
        /// <value>
        /// The consumer outlook export password.
        /// </value>
        [ConfigurationMap("ConsumerOutlookPassword")]
        public string ConsumerOutlookPassword { get; set; }
    }

    /// <summary>
    /// Gets or sets the consumer outlook authorisation.
    /// </summary>
    /// <value>
    /// The consumer outlook authorisation.
    /// </value>
    public class ConsumerOutlookExportAdvanced
    {
    }
}
