/*
 * Flattens a project, its source and destination connections and a batch choice into one record,
 * pairing each connection's id, name, platform, domain and test status.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Helpers;
using System;

namespace PoweredBy.DataAccess.Models
{
    public class ProjectConnectionBatchWizardEntry
    {
        public Guid ProjectId { get; set; }

        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }


        /// <summary>
        /// Strings start empty rather than null, so a reader sees an empty string when no value is
        /// set.
        /// </summary>
        public string ProjectName { get; set; } = string.Empty;
        public string SourceConnectionName { get; set; } = string.Empty;
        public string DestinationConnectionName { get; set; } = string.Empty;

        public string BatchName { get; set; } = string.Empty;
        public MigrationItemsBatchType MigrationItemsBatchType { get; set; }

        /// <summary>
        /// Platforms are plain integers here, while the test statuses keep their enum type.
        /// </summary>
        public int SourcePlatform { get; set; }
        public int DestinationPlatform { get; set; }

        public string SourceDomain { get; set; } = string.Empty;
        public string DestinationDomain { get; set; } = string.Empty;

        public PlatformConnectionStatus SourceTestStatus { get; set; }
        public PlatformConnectionStatus DestinationTestStatus { get; set; }

    }
}
