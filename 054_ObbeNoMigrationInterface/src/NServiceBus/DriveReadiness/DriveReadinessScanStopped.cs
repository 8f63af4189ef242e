/*
 * Defines the scan execution states and an NServiceBus event that reports a stopped scan with its
 * test results and stop reason.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    /// <summary>
    /// StringEnumConverter makes Json.NET write these values by name. Reordering the members leaves
    /// the JSON unchanged, but renaming one changes it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DriveReadinessScanExecutionStatus
    {
        Completed,
        CompletedWithWarnings,
        Cancelled,
        Failed,
        Pending,
        InProgress
    }

    public class DriveReadinessScanStopped : global::NServiceBus.IEvent
    {
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("tests")]
        public List<DriveReadinessTestStatusChanged> Tests { get; set; } = new List<DriveReadinessTestStatusChanged>();

        [JsonProperty("hasResults")]
        public bool HasResults { get; set; }

        /// <summary>
        /// Uses the same enum as the scan status, so any of the six states can be assigned here.
        /// </summary>
        [JsonProperty("stoppedReason")]
        public DriveReadinessScanExecutionStatus StoppedReason { get; set; }
    }
}
