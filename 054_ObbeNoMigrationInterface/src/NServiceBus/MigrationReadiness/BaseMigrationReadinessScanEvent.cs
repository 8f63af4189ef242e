namespace PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Shared fields for the scan lifecycle events, serialized with camel-case JSON names.
    /// </summary>
    public class BaseMigrationReadinessScanEvent
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the configuration identifier.
        /// </summary>
        /// <value>The configuration identifier.</value>
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the customer identifier.
        /// </summary>
        /// <value>The customer identifier.</value>
        [JsonProperty("customerId")]
        public Guid CustomerId { get; set; }
    }
}
