/*
 * Carries the outcome of an upload: project and configuration Guids, integer ids for the source,
 * destination and project connections, and three flags.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class UploadConfigurationConnectionsResultModel
    {
        public UploadConfigurationConnectionsResultModel() { }
        
        public Guid ProjectId { get; set; }
        public Guid ConfigurationId { get; set; }
        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }
        public int ProjectConnectionId { get; set; }
        public bool GoDirectlyToBatchScreen { get; set; }
        /// <summary>
        /// The source and the destination each have their own existing-connection flag, set
        /// separately.
        /// </summary>
        public bool IsExistingSourceConnection { get; set; }
        public bool IsExistingDestinationConnection { get; set; }
    }
}
