/*
 * NServiceBus command that asks to stop the drive readiness scan for one configuration and
 * customer, with camel-case JSON names.
 */
using Newtonsoft.Json;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public class StopDriveReadinessScan : global::NServiceBus.ICommand
    {
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        [JsonProperty("customerId")]
        public Guid CustomerId { get; set; }
    }
}
