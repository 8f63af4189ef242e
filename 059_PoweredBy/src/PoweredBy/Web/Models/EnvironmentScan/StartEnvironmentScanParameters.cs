/*
 * Carries the options for starting an environment scan: configuration, scan type and source
 * option, thread count, date windows for email and files, and flags for retries, permissions,
 * import and domain-level scanning.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.EnvironmentScan {
    public class StartEnvironmentScanParameters {

        public Guid ConfigurationId { get; set; } = Guid.Empty;

        public EnvironmentScanType ScanType { get; set; }
        public bool UseScanDataForEstimate { get; set; }
        public ScanSourceOption ScanSourceOption { get; set; }
        public bool ReportOnFilePermissions { get; set; } = false;


        /// <summary>
        /// The attribute carries the bounds 1 and 250, and an unset value of 0 lies outside them.
        /// </summary>
        [LocalizedRange(1, 250)]
        public int MaxThreads { get; set; }

        public bool RetryFailedUsers { get; set; } = false;
        public bool ShowAdditionalInformation { get; set; } = false;
        public bool ImportMigrationItems { get; set; } = false;

        /// <summary>
        /// Defaults to null rather than an empty list, so consumers must handle null.
        /// </summary>
        public List<UserType> EntityTypesToScan { get; set; } = null;

        /// <summary>
        /// These dates are not nullable; when unset they hold DateTime.MinValue.
        /// </summary>
        public DateTime EmailFromDateTime { get; set; }
        public DateTime EmailToDateTime { get; set; }
        public DateTime FilesFromDateTime { get; set; }
        public DateTime FilesToDateTime { get; set; }
        public bool DomainLevelScan { get; set; }
    }
}
