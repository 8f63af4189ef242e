/*
 * Holds the settings of one environment scan, and provider-specific subclasses override ReportType
 * with a fixed value. Newtonsoft.Json skips ReportType, OutputFolderPath, ItemsToScan, IsMailScan
 * and IsFileScan. A serialized copy therefore carries the scan type, thread count, source option,
 * domain-scan fields, date bounds and boolean switches, but not the items or the output folder.
 * IsMailScan and IsFileScan are worked out from ScanSourceOption on each read.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    public class BaseScanEnvironmentOptions
    {
        /// <summary>
        /// Written only through the protected setter of ReportType. In this base class the getter
        /// returns it, so it reads Undefined (0) unless a subclass sets it.
        /// </summary>
        private MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType reportTypeField;

        private string outputFolderPathField;

        private MelveVia.Grpc.Common.Models.Enums.EnvironmentScanType scanTypeField;

        /// <summary>
        /// Defaults to 0, and the setter stores any int as given.
        /// </summary>
        private int maxThreadsField;

        private System.Collections.Generic.List<MelveVia.Grpc.Common.Models.ItemToScan> itemsToScanField;

        private MelveVia.Grpc.Common.Models.Enums.ScanSourceOption scanSourceOptionField;

        private bool useScanDataForEstimateField;

        private bool reportOnFilePermissionsField;

        private bool retryFailedUsersField;

        private bool showAdditionalInformationField;

        private bool isTrialField;

        public BaseScanEnvironmentOptions()
        {
            // Starts empty so callers can add items at once. Because ItemsToScan is ignored by
            // Newtonsoft.Json, a deserialized instance keeps this empty list and not the sender's
            // items.
            this.ItemsToScan = new System.Collections.Generic.List<MelveVia.Grpc.Common.Models.ItemToScan>();
        }

        /// <summary>
        /// Virtual with a protected setter, so outside code cannot assign it and each scan-options
        /// subclass can override the getter with its own report type.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public virtual MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType ReportType
        {
            get
            {
                return this.reportTypeField;
            }
            protected set
            {
                this.reportTypeField = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string OutputFolderPath
        {
            get
            {
                return this.outputFolderPathField;
            }
            set
            {
                this.outputFolderPathField = value;
            }
        }

        public MelveVia.Grpc.Common.Models.Enums.EnvironmentScanType ScanType
        {
            get
            {
                return this.scanTypeField;
            }
            set
            {
                this.scanTypeField = value;
            }
        }

        public int MaxThreads
        {
            get
            {
                return this.maxThreadsField;
            }
            set
            {
                this.maxThreadsField = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<MelveVia.Grpc.Common.Models.ItemToScan> ItemsToScan
        {
            get
            {
                return this.itemsToScanField;
            }
            set
            {
                this.itemsToScanField = value;
            }
        }

        public MelveVia.Grpc.Common.Models.Enums.ScanSourceOption ScanSourceOption
        {
            get
            {
                return this.scanSourceOptionField;
            }
            set
            {
                this.scanSourceOptionField = value;
            }
        }

        /// <summary>
        /// A scan of the whole domain: the items come from the domain's entities (EntityTypesToScan,
        /// the int values of the export user types) and, with ImportMigrationItems, are taken in as
        /// migration items.
        /// </summary>
        public bool DomainLevelScan { get; set; }

        public bool ImportMigrationItems { get; set; }

        /// <summary>
        /// Starts empty and, unlike ItemsToScan, is serialized, so the entity-type selection
        /// survives a JSON round trip.
        /// </summary>
        public System.Collections.Generic.List<int> EntityTypesToScan { get; set; } = new System.Collections.Generic.List<int>();

        /// <summary>
        /// The date range of a domain-level scan, for mail and for files.
        /// </summary>
        public System.DateTime? EmailFromDateTime { get; set; }

        /// <summary>
        /// Like the other three date bounds, this stays null unless set. Nothing in this class
        /// checks that a From value comes before its To value.
        /// </summary>
        public System.DateTime? EmailToDateTime { get; set; }

        public System.DateTime? FilesFromDateTime { get; set; }

        public System.DateTime? FilesToDateTime { get; set; }

        public bool UseScanDataForEstimate
        {
            get
            {
                return this.useScanDataForEstimateField;
            }
            set
            {
                this.useScanDataForEstimateField = value;
            }
        }

        public bool ReportOnFilePermissions
        {
            get
            {
                return this.reportOnFilePermissionsField;
            }
            set
            {
                this.reportOnFilePermissionsField = value;
            }
        }

        public bool RetryFailedUsers
        {
            get
            {
                return this.retryFailedUsersField;
            }
            set
            {
                this.retryFailedUsersField = value;
            }
        }

        public bool ShowAdditionalInformation
        {
            get
            {
                return this.showAdditionalInformationField;
            }
            set
            {
                this.showAdditionalInformationField = value;
            }
        }

        /// <summary>
        /// Serialized, so the service's scan monitor sees the portal's trial flag.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return this.isTrialField;
            }
            set
            {
                this.isTrialField = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsMailScan
        {
            // True for Both or Email. With Email, this is true and IsFileScan is false; with Both,
            // both are true. Any other value, such as All, MailScanOnly or FullScan, makes both
            // false.
            get
            {
                return this.ScanSourceOption == MelveVia.Grpc.Common.Models.Enums.ScanSourceOption.Both || this.ScanSourceOption == MelveVia.Grpc.Common.Models.Enums.ScanSourceOption.Email;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsFileScan
        {
            // True for Both or File, mirroring IsMailScan: File alone gives true here and false
            // there.
            get
            {
                return this.ScanSourceOption == MelveVia.Grpc.Common.Models.Enums.ScanSourceOption.Both || this.ScanSourceOption == MelveVia.Grpc.Common.Models.Enums.ScanSourceOption.File;
            }
        }
    }
}
