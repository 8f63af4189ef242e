/*
 * Browser payload for a finished report generation. It copies the configuration id, migration item
 * id, generation state and optional generation time from the bus event. Json.NET writes them as
 * camel-case names. The state is written under "generateReportState", not "state" as in the other
 * payloads, so clients must read that key. GeneratedOn is nullable and is serialized as null when
 * the event has no time.
 */
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.Web.SignalR
{
    public class GenerateReportCompletedInfo
    {
        #region Private Fiels
        private Guid _configurationId;
        private string _migrationItemId;
        private GenerateReportState _state;
        private DateTime? _generatedOn;
        #endregion

        public GenerateReportCompletedInfo() { }
        /// <summary>
        /// Copies all four values from the event, which must not be null.
        /// </summary>
        public GenerateReportCompletedInfo(GenerateReportCompletedEvent args)
        {
            ConfigurationId = args.ConfigurationId;
            MigrationItemId = args.MigrationItemId;
            GenerateReportState = args.State;
            GeneratedOn = args.GeneratedOn;
        }

        [JsonProperty("configurationId")]
        public Guid ConfigurationId
        {
            get => _configurationId;
            set => _configurationId = value;
        }

        [JsonProperty("migrationItemId")]
        public string MigrationItemId
        {
            get => _migrationItemId;
            set => _migrationItemId = value;
        }

        /// <summary>
        /// The event's State is stored here; the JSON key is "generateReportState".
        /// </summary>
        [JsonProperty("generateReportState")]
        public GenerateReportState GenerateReportState
        {
            get => _state;
            set => _state = value;
        }

        /// <summary>
        /// Null when the event carries no generation time.
        /// </summary>
        [JsonProperty("generatedOn")]
        public DateTime? GeneratedOn
        {
            get => _generatedOn;
            set => _generatedOn = value;
        }
    }
}
