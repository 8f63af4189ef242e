/*
 * Carries the outcome of uploading configuration connections: the project and configuration ids,
 * the three connection ids, whether to go straight to the batch screen and whether each connection
 * already existed.
 */
using System;

namespace PoweredBy.Domain.Models
{
    public class UploadConfigurationConnectionsResult
    {
        public Guid ProjectId { get; set; }
        public Guid ConfigurationId { get; set; }
        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }
        public int ProjectConnectionId { get; set; }
        public bool GoDirectlyToBatchScreen { get; set; }

        public bool IsExistingSourceConnection { get; set; }

        public bool IsExistingDestinationConnection { get; set; }
    }
}
