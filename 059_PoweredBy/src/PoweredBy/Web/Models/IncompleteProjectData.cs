/*
 * Pairs a project identifier with the ids of its source and destination connections.
 */
using System;

namespace PoweredBy.Web.Models
{
    public class IncompleteProjectData
    {
        public Guid ProjectId { get; set; }
        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }
    }
}
