using mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Wrapper class for exchange service configurations
    /// </summary>
    public class ExchangeServiceConfiguration
    {
        /// <summary>
        /// Get or sets the connecting service
        /// </summary>
        public IAuthenticatedService Service { get; set; }

        /// <summary>
        /// Get or sets the request timeout for calls against the exchange webservice
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Get or sets the user to impersonate for the request
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        /// Get or sets the username of the user to impersonate for the request
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Get or sets the number of retries when exporting mails to a mailstore
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Get or sets the wait time between export retries
        /// </summary>
        public long MaxWait { get; set; }

        /// <summary>
        /// Get or sets the configuration's usage type
        /// </summary>
        /// <remarks>
        /// <para>true for connecting a exchange server for export.</para>
        /// <para>false for exchange import</para>
        /// </remarks>
        public bool Export { get; set; }
    }
}
