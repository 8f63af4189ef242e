/*
 * View model that extends the scan model with platform, configuration, project and import-summary
 * details. Defaults of Guid.Empty, empty strings and an empty ItemTypes list spare callers from
 * null checks on those fields. SourceDomain and SourcePlatformIcon, however, start as null.
 */
using mireza.Migration.Core.EnvironmentScan;
using PoweredBy.Domain.Platforms;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.EnvironmentScan {
    public class EnvironmentScanViewModel : EnvironmentScanModel {
        public EnvironmentScanViewModel() { }
        public SourcePlatform SourcePlatform { get; set; }
        /// <summary>
        /// Nullable, so the destination can be absent, and it starts as null.
        /// </summary>
        public DestinationPlatform? DestinationPlatform { get; set; } = null;
        public string ConfigurationName { get; set; } = string.Empty;
        public string ImportItemsSummary { get; set; } = string.Empty;
        public List<EntityTypeToScanModel> ItemTypes { get; set; } = new List<EntityTypeToScanModel>();
        public Guid ConfigurationId { get; set; } = Guid.Empty;
        public Guid ProjectId { get; set; } = Guid.Empty;
        public string SourceDomain { get; set; }
        public string SourcePlatformIcon { get; set; }
        /// <summary>
        /// Both import fields stay null until an import has been recorded.
        /// </summary>
        public DateTime? ImportItemsCompletedOn { get; set; }
        public int? ImportedItemsCount { get; set; }
    }
}
