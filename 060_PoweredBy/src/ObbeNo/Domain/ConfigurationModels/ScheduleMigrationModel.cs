using mireza.Migration.Core;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.License;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.Localization.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels
{
	/// <summary>
	/// Represent the Schedule migration model
	/// </summary>
	public class ScheduleMigrationModel
	{
		/// <summary>
		/// Gets or sets the count of items to migrate
		/// </summary>
		[Localization("Configuration.Summary_Migrating_Items")]
		public string CountMigrationItems { get; set; }
		/// <summary>
		/// Gets or sets the source descripion used
		/// </summary>
		[Localization("Configuration.Summary_Source")]
		public string Source { get; set; }
		/// <summary>
		/// Gets or sets the destination description we've used
		/// </summary>
		[Localization("Configuration.Summary_Destination")]
		public string Destination { get; set; }
		/// <summary>
		/// Gets or sets the configuration id
		/// </summary>
		public Guid ConfigurationId {get;set;}
		/// <summary>
		/// Gets or sets the project id
		/// </summary>
		public Guid ProjectId { get; set; }
        /// <summary>
        /// One migration at a time. Determines if the user can currently start a new migration.
        /// </summary>
        public bool MigrationInProgress { get; set; }
        /// <summary>
        /// Total number of migration items to migrate. Cannot migrate without any items.
        /// </summary>
        public int ItemCount { get; set; }
        /// <summary>
        /// The license status. the user can only start a migration if they have appropriate licenses.
        /// </summary>
        public LicenseStatus LicenseStatus { get; set; }
        /// <summary>
        /// The license message if there is a problem - used to display a message to the user to get the correct licensing.
        /// </summary>
        public string LicenseMessage { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime EmailDateFrom { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime EmailDateTo { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime AppointmentsDateFrom { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime AppointmentsDateTo { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime DocumentsDateFrom { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime DocumentsDateTo { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime ChatMessagesDateFrom { get; set; }
        /// <summary>
        /// Prepopulate some email filter values.
        /// </summary>
        public DateTime ChatMessagesDateTo { get; set; }
        /// <summary>
        /// Migration data source Platform
        /// </summary>
        public MigrationPlatformExport PlatformExport { get; set; }
        /// <summary>
        /// Migration data destination Platform
        /// </summary>
        public MigrationPlatformImport PlatformImport { get; set; }
        /// <summary>
        /// Migration job header message
        /// </summary>
        public string HeaderMessage { get; set; }
        /// <summary>
        /// Flag denoting if the migration is scheduled
        /// </summary>
        public bool IsScheduled { get; set; }
        /// <summary>
        /// Migration scheduled date
        /// </summary>
        public DateTime? ScheduledOn { get; set; }
        /// <summary>
        /// Migration configuration errors list
        /// </summary>
        public List<ConfigurationError> ConfigurationErrors { get; set; }
        /// <summary>
        /// Determine if the migration is ready for scheduling
        /// </summary>
        public bool ReadyForScheduling { get; set; }
        /// <summary>
        /// Office365 VolumeCap progress model
        /// </summary>
        public VolumeCapProgressModel VolumeCap { get; set; }
        /// <summary>
        /// Display check network status
        /// </summary>
        public bool ShowCheckUsers { get; set; }
        /// <summary>
        /// The Coexistence summary model.
        /// </summary>
        public OfficeCoExistenceSummary CoExistence { get; set; }
        /// <summary>
        /// Migaration chat messages
        /// </summary>
        public bool MigrateChats { get; set; }
        /// <summary>
        /// Source domain (used for coexistence), - used to configure an AVT later
        /// </summary>
        public string SourceDomain { get; set; }
        /// <summary>
        /// Destination domain (used for coexistence)  - used to configure an AVT later
        /// </summary>
        public string DestinationDomain { get; set; }
        /// <summary>
        /// Should show the User Migration Status report at the end of a migration
        /// </summary>
        public bool ShowFailedItems { get; set; }
	}
}
