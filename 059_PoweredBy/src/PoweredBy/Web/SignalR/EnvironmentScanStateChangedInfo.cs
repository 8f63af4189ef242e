/*
 * Browser payload for an environment scan state change. It copies the configuration id and scanner
 * status from the bus event, and Json.NET writes them as "configurationId" and "state". The
 * parameterless constructor lets an empty instance be created and filled later, for example by
 * Json.NET when deserializing.
 */
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using mireza.Migration.Core.EnvironmentScan;
using Newtonsoft.Json;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.Web.SignalR
{
    public class EnvironmentScanStateChangedInfo
    {
        private Guid _configurationId;
        private EnvironmentScannerStatus _state;

        public EnvironmentScanStateChangedInfo() { }
        /// <summary>
        /// Dereferences args without a check, so a null event throws NullReferenceException.
        /// </summary>
        public EnvironmentScanStateChangedInfo(EnvironmentScanStateChangedEvent args)
        {
            ConfigurationId = args.ConfigurationId;
            State = args.State;
        }

        [JsonProperty("configurationId")]
        public Guid ConfigurationId
        {
            get => _configurationId;
            set => _configurationId = value;
        }

        [JsonProperty("state")]
        public EnvironmentScannerStatus State
        {
            get => _state;
            set => _state = value;
        }
    }
}
