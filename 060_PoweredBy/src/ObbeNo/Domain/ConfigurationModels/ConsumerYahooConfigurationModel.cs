using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Gets or sets the consumer yahoo export authorisation.
    /// </summary>
    /// <value>
    /// The consumer yahoo export authorisation.
    /// </value>
    public class ConsumerYahooExport
    {
        /// <summary>
        /// Gets or sets the consumer yahoo export user name.
        /// </summary>
        /// <value>
        /// The consumer yahoo export user name.
        /// </value>
        [ConfigurationMap("ConsumerYahooName")]
        public string ConsumerYahooName { get; set; }

        /// <summary>
        /// Gets or sets the consumer yahoo export  password.
        /// </summary>
        /// <value>
        /// The consumer yahoo export  password.
        /// </value>
        [ConfigurationMap("ConsumerYahooPassword")]
        public string ConsumerYahooPassword { get; set; }
    }

    /// <summary>
    /// Gets or sets the consumer yahoo export authorisation.
    /// </summary>
    /// <value>
    /// The consumer yahoo export authorisation.
    /// </value>
    public class ConsumerYahooExportAdvanced
    { }
}
