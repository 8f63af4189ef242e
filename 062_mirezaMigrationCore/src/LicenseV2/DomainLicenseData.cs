using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.LicenseV2
{
    /// <summary>
    /// License data of domain required for license check.
    /// </summary>
    public class DomainLicenseData
    {
        private string domain;
        private int usedCount;
        private int maxCount;
        private bool progressStatsEnabled;
        /// <summary>
        /// Null until it is assigned. Callers must check before iterating.
        /// </summary>
        private List<PlatformData> platforms;

        /// <summary>
        /// Constructs instance.
        /// </summary>
        public DomainLicenseData()
        {
        }

        /// <summary>
        /// Domain name
        /// </summary>
        public string Domain { get => domain; set => domain = value; }

        /// <summary>
        /// Count of users migrated.
        /// </summary>
        public int UsedCount { get => usedCount; set => usedCount = value; }

        /// <summary>
        /// Count of users licensed to be migrated.
        /// </summary>
        public int MaxCount { get => maxCount; set => maxCount = value; }

        /// <summary>
        /// Is progress stat logging enabled.
        /// </summary>
        public bool ProgressStatsEnabled { get => progressStatsEnabled; set => progressStatsEnabled = value; }

        /// <summary>
        /// Details about platform licensing and expiry.
        /// </summary>
        public List<PlatformData> Platforms { get => platforms; set => platforms = value; }
    }

    /// <summary>
    /// License and expiry data of platform
    /// </summary>
    public class PlatformData
    {
        private string source;
        private string destination;
        private string detailSource;
        private string detailDestination;
        /// <summary>
        /// Read by Expiry as ticks for a UTC DateTime. A value of 0 gives 01 Jan 0001.
        /// </summary>
        private long expiryTicks;
        private LicenseType licenseType;

        public PlatformData()
        {
        }

        /// <summary>
        /// Source platform
        /// </summary>
        public string Source { get => source; set => source = value; }

        /// <summary>
        /// Destination platform
        /// </summary>
        public string Destination { get => destination; set => destination = value; }

        /// <summary>
        /// Additional details about Source platform.
        /// </summary>
        public string DetailSource { get => detailSource; set => detailSource = value; }

        /// <summary>
        /// Additional details about Destination platform.
        /// </summary>
        public string DetailDestination { get => detailDestination; set => detailDestination = value; }


        /// <summary>
        /// Expiry in UTC DateTime.ticks.
        /// </summary>
        public long ExpiryTicks { get => expiryTicks; set => expiryTicks = value; }

        /// <summary>
        /// License type.
        /// </summary>
        public LicenseType LicenseType { get => licenseType; set => licenseType = value; }

        /// <summary>
        /// String representation of expiry.
        /// </summary>
        public string Expiry
        {
            // Uses a 12-hour clock with AM/PM and the current culture for month names. For
            // example, 13:05 on 2 Mar 2030 shows as "02 Mar 2030 (01:05 PM UTC)".
            get => new DateTime(ExpiryTicks).ToString("dd MMM yyyy (hh:mm tt UTC)");
        }
    }
}
