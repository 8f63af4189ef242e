/*
 * Mutable settings for a project's connections: the project ID, batch name and type, migration
 * phase, source and destination connection IDs, and tags.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;

namespace PoweredBy.Web.Models
{
    public class ConnectionsProjectConfigurationModel
    {
        public string ProjectId { get; set; }
        public string BatchName { get; set; }
        /// <summary>
        /// Phase and connection IDs are nullable, so an unset value stays null instead of becoming
        /// zero.
        /// </summary>
        public MigrationPhase? MigrationPhase { get; set; }
        public MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType MigrationItemsBatchType { get; set; }
        public int? SourceConnectionId { get; set; }
        public int? DestinationConnectionId { get; set; }
        public string Tags { get; set; }
    }
}
