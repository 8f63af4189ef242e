using mireza.Migration.Core;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    /// <summary>
    /// The configuration used to run item state checks
    /// </summary>
    public class ItemStateCheckConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether [check items only].
        /// </summary>
        /// <value><c>true</c> if [check items only]; otherwise, <c>false</c>.</value>
        public bool CheckItemsOnly { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [system address book].
        /// </summary>
        /// <value><c>true</c> if [system address book]; otherwise, <c>false</c>.</value>
        public bool SystemAddressBook { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ItemStateCheckConfiguration"/> is stopped.
        /// </summary>
        /// <value><c>true</c> if stopped; otherwise, <c>false</c>.</value>
        public bool Stopped { get; set; }
        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public Configuration Configuration { get; set; }
        /// <summary>
        /// Gets a value indicating whether [check items exist].
        /// </summary>
        /// <value><c>true</c> if [check items exist]; otherwise, <c>false</c>.</value>
        public bool CheckItemsExist { get { return Configuration.CheckUsersExist; } }
        /// <summary>
        /// Gets a value indicating whether [create users].
        /// </summary>
        /// <value><c>true</c> if [create users]; otherwise, <c>false</c>.</value>
        public bool CreateUsers { get { return Configuration.CreateUsers; } }
        /// <summary>
        /// Gets a value indicating whether [check services enabled].
        /// </summary>
        /// <value><c>true</c> if [check services enabled]; otherwise, <c>false</c>.</value>
        public bool CheckServicesEnabled { get { return Configuration.CheckServicesEnabled; } }
        /// <summary>
        /// Gets the migration platform import.
        /// </summary>
        /// <value>The migration platform import.</value>
        public MigrationPlatformImport MigrationPlatformImport { get { return Configuration.MigrationPlatformImport; } }
        /// <summary>
        /// Gets the migration platform export.
        /// </summary>
        /// <value>The migration platform export.</value>
        public MigrationPlatformExport MigrationPlatformExport { get { return Configuration.MigrationPlatform; } }
        /// <summary>
        /// Gets the Google export email API.
        /// </summary>
        /// <value>The Google export email API.</value>
        public GoogleExportEmailApi GoogleExportEmailApi { get { return Configuration.GoogleExportEmailApi; } }
    }
}
