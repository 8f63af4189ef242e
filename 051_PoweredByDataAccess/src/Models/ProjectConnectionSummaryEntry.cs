/*
 * Shapes a project summary that groups connections into source and destination pairs, each side
 * described by id, name, platform, domain and test status.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Helpers;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models
{
    public class ProjectConnectionSummaryEntry
    {
        public Guid ProjectId { get; set; }
        public Guid CustomerId { get; set; }
        public string ProjectName { get; set; } = string.Empty;
        public DateTime CreatedOn { get; set; }
        public bool IsArchived { get; set; }
        public bool IncompleteConnections { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add pairs or iterate without a null check.
        /// </summary>
        public List<ConnectionPair> Connections { get; set; } = new List<ConnectionPair>();
    }

    public class ConnectionPair
    {
        /// <summary>
        /// Either side of a pair may be null, so code reading a pair must check both.
        /// </summary>
        public ConnectionSummaryEntry? SourceConnection { get; set; }
        public ConnectionSummaryEntry? DestinationConnection  { get; set; }       
    }

    public class ConnectionSummaryEntry
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int PlatformId { get; set; }
        public string Domain { get; set; } = string.Empty;
        public PlatformConnectionStatus TestStatus { get; set; }
    }
}
