using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using System.Web;

namespace PoweredBy.Web.SignalR
{
    /// <summary>
    /// Status payload pushed to browsers for one migration.
    /// </summary>
    public class MigrationStateInfo
    {
        public MigrationStateInfo()
        {
        }

        /// <summary>
        /// The browser payload of a bus event that reports a migration's overall state.
        /// </summary>
        public MigrationStateInfo(PoweredBy.MigrationInterface.NServiceBus.Events.OverallStateChangedEvent e)
        {
            MigrationId = e.MigrationId;
            State = e.State;
        }

        /// <summary>
        /// Migration Id
        /// </summary>
        [JsonProperty("migrationId")]
        public string MigrationId { get; set; }

        /// <summary>
        /// Migration State
        /// </summary>
        [JsonProperty("state")]
        public MigrationProcessState State { get; set; }

        /// <summary>
        /// True if a migration process is in progress
        /// </summary>
        [JsonProperty("inProgress")]
        public bool InProgress { get { return State == MigrationProcessState.Running || State == MigrationProcessState.Initializing || State == MigrationProcessState.Stopping || State == MigrationProcessState.Paused; } }
    }
}
