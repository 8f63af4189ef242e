/*
 * Holds the state of one drive readiness scan for a configuration, serialized by Json.NET with
 * camel-case names. It is the payload of DriveReadinessScanStatusResponse and the return type of
 * IDriveReadinessScanService.GetStatus.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public class DriveReadinessScanStatus
    {
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("requiredForConfig")]
        public bool RequiredForConfig { get; set; }

        [JsonProperty("hasPreviouslyRun")]
        public bool HasPreviouslyRun { get; set; }

        [JsonProperty("hadWarnings")]
        public bool HadWarnings { get; set; }

        [JsonProperty("lastRunDate")]
        public DateTime? LastRunDate { get; set; }

        /// <summary>
        /// Starts as an empty list, so a status without test results serializes as an empty array
        /// rather than null.
        /// </summary>
        [JsonProperty("tests")]
        public List<DriveReadinessTestStatusChanged> Tests { get; set; } = new List<DriveReadinessTestStatusChanged>();

        [JsonProperty("hasResults")]
        public bool HasResults { get; set; }

        /// <summary>
        /// Defaults to Pending until a caller assigns another execution state.
        /// </summary>
        [JsonProperty("status")]
        public DriveReadinessScanExecutionStatus Status { get; set; } = DriveReadinessScanExecutionStatus.Pending;

        /// <summary>
        /// Excluded from JSON, so the results path exists only on the in-process object and never
        /// appears in serialized output.
        /// </summary>
        [JsonIgnore]
        public string ResultsPath { get; set; }
    }
}
