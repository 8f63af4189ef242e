/*
 * Holds the settings for one environment scan run: which customer and configuration it belongs to,
 * which item or items to scan, how many threads to use, where to write output, and which report
 * and options apply. It has no behaviour of its own. Every property simply reads or writes its
 * backing field, so the object does no validation and keeps whatever values the caller sets.
 */
using System;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core
{
    public class EnvironmentScanProcessOptions
    {
        #region Fields

        /// <summary>
        /// Guid.Empty until assigned, like configurationId.
        /// </summary>
        private Guid customerId;

        private Guid configurationId;

        /// <summary>
        /// Backs ItemToScan only. It is separate from the ItemsToScan list, and setting one does
        /// not change the other.
        /// </summary>
        private ItemToScan itemToScan;

        /// <summary>
        /// Starts at 1, so a caller that never sets MaxThreads gets a single-threaded value. The
        /// setter accepts any int, including zero or negatives, without checking.
        /// </summary>
        private int maxThreads = 1;

        /// <summary>
        /// Null until set. The options do not check that the path exists or is writable.
        /// </summary>
        private string outputFolderPath;

        private bool reportOnFilePermissions;

        private ScanSourceOption scanSourceOption;

        private EnvironmentScanReportType reportType;

        /// <summary>
        /// False by default, as are the other boolean options here.
        /// </summary>
        private bool retryFailedUsers;

        private bool showAdditionalInformation;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves every field at its default, so ItemsToScan is an empty list and MaxThreads is 1
        /// right after construction.
        /// </summary>
        public EnvironmentScanProcessOptions()
        { }

        #endregion Constructors

        #region Properties

        public Guid CustomerId
        {
            get
            {
                return customerId;
            }

            set
            {
                customerId = value;
            }
        }

        public Guid ConfigurationId
        {
            get
            {
                return configurationId;
            }

            set
            {
                configurationId = value;
            }
        }

        /// <summary>
        /// The items a many-item scan goes through (starts empty, not null).
        /// </summary>
        public System.Collections.Generic.List<ItemToScan> ItemsToScan { get; set; } = new System.Collections.Generic.List<ItemToScan>();

        /// <summary>
        /// The single item of a one-item scan.
        /// </summary>
        public ItemToScan ItemToScan
        {
            get
            {
                return itemToScan;
            }

            set
            {
                itemToScan = value;
            }
        }

        public int MaxThreads
        {
            get
            {
                return maxThreads;
            }

            set
            {
                maxThreads = value;
            }
        }

        public string OutputFolderPath
        {
            get
            {
                return outputFolderPath;
            }

            set
            {
                outputFolderPath = value;
            }
        }

        public bool ReportOnFilePermissions
        {
            get
            {
                return reportOnFilePermissions;
            }

            set
            {
                reportOnFilePermissions = value;
            }
        }

        public ScanSourceOption ScanSourceOption
        {
            get
            {
                return scanSourceOption;
            }

            set
            {
                scanSourceOption = value;
            }
        }

        public EnvironmentScanReportType ReportType
        {
            get
            {
                return reportType;
            }

            set
            {
                reportType = value;
            }
        }

        public bool RetryFailedUsers
        {
            get
            {
                return retryFailedUsers;
            }

            set
            {
                retryFailedUsers = value;
            }
        }

        public bool ShowAdditionalInformation { get => showAdditionalInformation; set => showAdditionalInformation = value; }

        #endregion Properties
    }
}
