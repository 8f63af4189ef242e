/*
 * Holds the data for a batch overview of one project's destination connection.
 * ProjectConnectionBatchesOverviewModel carries the project identity and the destination
 * connection details. ProjectConnectionSources then holds one ProjectConnectionSourceModel for
 * each source connection of the project. Each source entry carries its own batch list, scan flags,
 * platform, icon and allowed actions.
 */
using mireza.Migration.Core;
using Newtonsoft.Json;
using PoweredBy.Web.Models.Users;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models
{
    public class ProjectConnectionBatchesOverviewModel
    {
        public ProjectConnectionBatchesOverviewModel()
        {

        }

        public string ProjectName { get; set; }

        public Guid ProjectId { get; set; }

        public string DestinationPlatformName { get; set; }

        public string DestinationDomain { get; set; }

        public int DestinationConnectionId { get; set; }

        public string DestinationConnectionName { get; set; }

        public IEnumerable<ProjectConnectionSourceModel> ProjectConnectionSources { get; set; }
    }

    public class ProjectConnectionSourceModel
    {
        public ProjectConnectionSourceModel()
        {

        }

        public int ProjectConnectionId { get; set; }

        public string SourcePlatformName { get; set; }

        public string SourceDomain { get; set; }

        public int SourceConnectionId { get; set; }

        public string SourceConnectionName { get; set; }

        public bool SupportBatchScan { get; set; }

        public IEnumerable<ConnectionBatchModel> Batches { get; set; }

        public bool DomainScanRunning { get; set; }

        /// <summary>
        /// Newtonsoft's StringEnumConverter serializes this enum as its member name instead of its
        /// numeric value, so JSON readers receive the name.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MigrationPlatformExport SourcePlatform { get; set; }

        public string SourcePlatformIcon { get; set; }

        public AllowedActionsModel AllowedActions { get; set; }
    }
}
