/*
 * Common settings for an environment scan. Subclasses fix ReportType by overriding it, and
 * properties marked JsonIgnore stay out of Newtonsoft.Json serialization.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using mireza.Migration.Core.EnvironmentScan.Validation;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class BaseScanEnvironmentOptions
    {
        public BaseScanEnvironmentOptions()
        {
            // Starts empty so callers can add items at once; because it is JsonIgnore, the list is
            // not filled from JSON.
            ItemsToScan = new List<ItemToScan>();
        }

        /// <summary>
        /// Holds the enum default until a subclass sets or overrides it.
        /// </summary>
        [JsonIgnore]
        public virtual EnvironmentScanReportType ReportType { get; protected set; }

        /// <summary>
        /// Output folder path
        /// </summary>
        [JsonIgnore]
        public string OutputFolderPath { get; set; }

        public EnvironmentScanType ScanType { get; set; }

        public int MaxThreads { get; set; }

        [JsonIgnore]
        public List<ItemToScan> ItemsToScan { get; set; }

        public ScanSourceOption ScanSourceOption { get; set; }

        public bool UseScanDataForEstimate { get; set; }

        public bool ReportOnFilePermissions { get; set; }

        [JsonIgnore]
        public bool IsTrial { get; set; }
    }
}
