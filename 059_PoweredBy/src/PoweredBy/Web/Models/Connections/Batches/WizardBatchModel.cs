/*
 * A plain data holder for the batch wizard page, carrying the batch and project ids and names, the
 * source and destination connections with their domains, platform ids and icons, the batch type,
 * and flags for whether a migration is running and whether readiness is supported.
 */
namespace PoweredBy.Web.Models.Connections.Batches
{
    using mireza.Migration.Core.Enums;
    using System;

    /// <summary>
    ///     Http Wizard Model page@model WizardConfig
    /// </summary>
    public class WizardBatchModel
    {
        public string ProjectName { get; set; }

        public Guid ConfigurationId { get; set; }

        public Guid ProjectId { get; set; }

        public string BatchName { get; set; }

        public int SourceConnectionId { get; set; }

        public string SourceConnectionName { get; set; }

        public int DestinationConnectionId { get; set; }

        public string DestinationConnectionName { get; set; }

        public string SourceDomain { get; set; }

        public string DestinationDomain { get; set; }

        public string SourcePlatformIcon { get; set; }

        public int SourcePlatformId { get; set; }

        public string DestinationPlatformIcon { get; set; }

        public int DestinationPlatformId { get; set; }

        /// <summary>
        /// The batch type is named by its full MelveVia namespace path, since the only Enums
        /// namespace imported here is mireza.Migration.Core.Enums.
        /// </summary>
        public MelveVia.Grpc.Common.Models.Enums.MigrationItemsBatchType ItemsBatchType { get; set; }

        public bool MigrationIsInProgress { get; set; }

        public bool IsReadinessSupported { get; set; }
    }
}
