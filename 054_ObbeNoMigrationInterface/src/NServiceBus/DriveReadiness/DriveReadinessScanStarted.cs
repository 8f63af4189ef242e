/*
 * NServiceBus event carrying a configuration id and a timestamp, with Json.NET property names in
 * camel case.
 */
using Newtonsoft.Json;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public class DriveReadinessScanStarted : global::NServiceBus.IEvent
    {
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }
    }
}
