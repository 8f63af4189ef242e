using PoweredBy.Domain.Platforms;
using PoweredBy.Localization.Attributes;
using System.Runtime.Serialization;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Represent the summary model
    /// </summary>
    [KnownType(typeof(GoogleVaultImportModel))]
    [KnownType(typeof(GoogleAppsImportModel))]
    [KnownType(typeof(GoogleAppsExportModel))]
    [KnownType(typeof(GeneralMigrationModel))]
    [KnownType(typeof(ExchangeImportModel))]
    [KnownType(typeof(ExchangeExportNewModel))]
    [KnownType(typeof(ZimbraSettingsExportModel))]
    [KnownType(typeof(ScalixSettingsExportModel))]
    [KnownType(typeof(OfficeImportModel))]
    [KnownType(typeof(OfficeExportModel))]
    [KnownType(typeof(ImapExportModel))]
    [KnownType(typeof(OracleCommunicationsExportModel))]
    [KnownType(typeof(DropBoxExportSettingsModel))]
    public class SummaryModel
    {
        /// <summary>
        /// Gets or sets the name of the project
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// Gets or sets the source platform
        /// </summary>
        public SourcePlatform SourcePlatform { get; set; }
        /// <summary>
        /// Gets or sets the destination platform
        /// </summary>
        public DestinationPlatform DestinationPlatform { get; set; }
        /// <summary>
        /// Gets or sets the source settings
        /// </summary>
        public object SourceSettings { get; set; }
        /// <summary>
        /// Gets or sets the destination settings
        /// </summary>
        public object DestinationSettings { get; set; }
        /// <summary>
        /// Gets or sets the users
        /// </summary>
        public string Users { get; set; }
        /// <summary>
        /// Gets or sets the users to migrate
        /// </summary>
        public string UsersToMigrate { get; set; }
      /// <summary>
      /// Gets or sets the general migration
      /// </summary>
        public GeneralMigrationModel GeneralMigration { get; set; }
        /// <summary>
        /// Gets or sets the schedule migration
        /// </summary>
        public ScheduleMigrationModel ScheduleMigration { get; set; }
        /// <summary>
        /// Flag indicating if the source environment scan is available
        /// </summary>
        public bool EnvironmentScanAvailable { get; set; }
         /// <summary>
        /// Gets or sets the source environment scan type
        /// </summary>
        public string EnvironmentScanType { get; set; }
         /// <summary>
        /// Gets or sets the source environment scan option - all or by user
        /// </summary>
        public string EnvironmentScanSourceOption { get; set; }
    }

    /// <summary>
    /// Pairs a source platform with a destination platform and carries no settings.
    /// </summary>
    public class ToolsModel
    {
        /// <summary>
        /// Source platform
        /// </summary>
        public SourcePlatform Source { get; set; }
        /// <summary>
        /// Destination platform
        /// </summary>
        public DestinationPlatform Destination { get; set; }
    }
}
