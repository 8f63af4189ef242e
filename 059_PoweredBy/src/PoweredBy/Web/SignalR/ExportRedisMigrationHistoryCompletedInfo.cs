/*
 * Browser payload for the final state of exporting migration history from Redis into SQLite. The
 * state is serialized as "state", and the alias pins its type to the enum in the gRPC enums
 * namespace.
 */
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using ExportMigrationHistoryFromRedisToSqliteState = MelveVia.Grpc.Common.Models.Enums.ExportMigrationHistoryFromRedisToSqliteState;

namespace PoweredBy.Web.SignalR
{
    public class ExportRedisMigrationHistoryCompletedInfo
    {
        #region Private Fields

        private ExportMigrationHistoryFromRedisToSqliteState _state;

        #endregion

        public ExportRedisMigrationHistoryCompletedInfo() { }
        /// <summary>
        /// Takes only the state, not the whole event; the bus handler passes message.State.
        /// </summary>
        public ExportRedisMigrationHistoryCompletedInfo(ExportMigrationHistoryFromRedisToSqliteState state)
        {
            State = state;
        }
        
        [JsonProperty("state")]
        public ExportMigrationHistoryFromRedisToSqliteState State 
        {
            get => _state;
            set => _state = value;
        }
    }
}
