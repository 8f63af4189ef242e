/*
 * Holds one flat row of a project-connection summary list: project and customer ids, the creation
 * time, the id, platform, domain and name of both the source and destination connections, and a
 * Data string. It only carries values and has no behaviour.
 */
namespace PoweredBy.DataAccess.Models
{
    using System;

    public class ProjectConnectionSummaryListEntry
    {
        public int Id { get; set; }
        public Guid ProjectId { get; set; }
        public string ProjectName { get; set; }
        public Guid CustomerId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }
        public int SourceConnectionPlatformId { get; set; }
        public string SourceConnectionDomain { get; set; }
        public string SourceConnectionName { get; set; }
        public int DestinationConnectionPlatformId { get; set; }
        public string DestinationConnectionDomain { get; set; }
        public string DestinationConnectionName { get; set; }
        public string Data { get; set; }
    }
}
