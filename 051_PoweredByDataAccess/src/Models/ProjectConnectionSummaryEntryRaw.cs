/*
 * Holds one flat row for a project and at most one source and one destination connection; every
 * connection column is nullable, so a row can describe a project lacking either side.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Helpers;
using System;

namespace PoweredBy.DataAccess.Models
{
    public class ProjectConnectionSummaryEntryRaw
    {
        public Guid ProjectId { get; set; }
        public Guid CustomerId { get; set; }       
        public string ProjectName { get; set; } = string.Empty;
        public DateTime CreatedOn { get; set; }
        public bool IsArchived { get; set; }
        public bool IncompleteConnections { get; set; }
        /// <summary>
        /// These fields match one ConnectionPair of ProjectConnectionSummaryEntry spelled out as
        /// columns, and each is nullable on its own, so nothing here ties a null id to a null name
        /// or status.
        /// </summary>
        public int? SourceConnectionId { get; set; }
        public string? SourceConnectionName { get; set; }
        public string? SourceConnectionDomain { get; set; }
        public int? SourceConnectionPlatformId { get; set; }
        public PlatformConnectionStatus? SourceTestStatus { get; set; }
        public int? DestinationConnectionId { get; set; }
        public string? DestinationConnectionName { get; set; }
        public string? DestinationConnectionDomain { get; set; }
        public int? DestinationConnectionPlatformId { get; set; }
        public PlatformConnectionStatus? DestinationTestStatus { get; set; }
    }
}
