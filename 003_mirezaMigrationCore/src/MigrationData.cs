/*
 * Holds migration statistics for reporting as a plain data object. Each private field backs one
 * public property whose getter and setter pass the value through unchanged, with no validation,
 * derivation or cross-field checks. The default constructor sets nothing, so every field keeps its
 * type default: strings start null, counters and rates start at zero, and Online starts false
 * until a caller assigns it.
 */
using System.Diagnostics.CodeAnalysis;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Migration statistics payload for reporting
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
    public class MigrationData
    {
        /// <summary>
        /// Stays null until assigned, so readers of DomainId must handle a missing value.
        /// </summary>
        private string domainId;
        private string sourcePlatform;
        private string destinationPlatform;
        /// <summary>
        /// Stored as a raw long with no unit fixed by this class, so whoever fills it and whoever
        /// reads it must agree on the unit.
        /// </summary>
        private long elapsedTime;
        /// <summary>
        /// The item counters are independent fields; nothing here checks that the per-type totals
        /// or the failure count add up to, or stay within, totalItems.
        /// </summary>
        private long totalItems;
        private long totalItemsFailure;
        private long totalEmail;
        private long totalAppointments;
        private long totalContacts;
        private long totalGroups;
        private long totalSize;
        private string version;
        /// <summary>
        /// The rate fields are stored values, never computed here from totalSize, totalItems or
        /// elapsedTime, so the caller must keep them consistent with those totals.
        /// </summary>
        private double kbPerSec;
        private double itemsPerSec;
        private string platformArchitecture;
        private long serverCount;
        /// <summary>
        /// Reads as false when never set, which cannot be told apart from an explicit false.
        /// </summary>
        private bool online;

        /// <summary>
        /// Default
        /// </summary>
        public MigrationData()
        {
        }

        /// <summary>
        /// Source Migration Domain ID
        /// </summary>
        public string DomainId
        {
            get { return domainId; }
            // Accepts any string, including null or empty, with no trimming or format check.
            set { domainId = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public string SourcePlatform
        {
            get { return sourcePlatform; }
            set { sourcePlatform = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public string DestinationPlatform
        {
            get { return destinationPlatform; }
            set { destinationPlatform = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long ElapsedTime
        {
            get { return elapsedTime; }
            set { elapsedTime = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
       
        public long TotalItems
        {
            get { return totalItems; }
            // No range check, so negative counts are stored as given.
            set { totalItems = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long TotalItemsFailure
        {
            get { return totalItemsFailure; }
            set { totalItemsFailure = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long TotalEmail
        {
            get { return totalEmail; }
            set { totalEmail = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long TotalAppointments
        {
            get { return totalAppointments; }
            set { totalAppointments = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long TotalContacts
        {
            get { return totalContacts; }
            set { totalContacts = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long TotalGroups
        {
            get { return totalGroups; }
            set { totalGroups = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long TotalSize
        {
            get { return totalSize; }
            set { totalSize = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public double KbPerSec
        {
            get { return kbPerSec; }
            set { kbPerSec = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public double ItemsPerSec
        {
            get { return itemsPerSec; }
            set { itemsPerSec = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public string PlatformArchitecture
        {
            get { return platformArchitecture; }
            set { platformArchitecture = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public long ServerCount
        {
            get { return serverCount; }
            set { serverCount = value; }
        }

        /// <summary>
        /// For reporting
        /// </summary>
        public bool Online
        {
            get { return online; }
            set { online = value; }
        }
    }
}
