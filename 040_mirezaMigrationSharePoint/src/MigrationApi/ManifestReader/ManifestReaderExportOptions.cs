using mireza.Migration.Core.EnvironmentScan.SharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;

namespace mireza.Migration.SharePoint.MigrationApi.ManifestReader {
    /// <summary>
    ///     Class ManifestReaderExportOptions.
    /// </summary>
    /// <seealso cref="mireza.Migration.SharePoint.MigrationApi.ManifestReader.ManifestReaderOptions" />
    public class ManifestReaderExportOptions : ManifestReaderOptions {
        /// <summary>
        ///     Gets or sets a value indicating whether this instance is an environment scan.
        /// </summary>
        /// <value><c>true</c> if this instance is an environment scan; otherwise, <c>false</c>.</value>
        public bool IsEnvironmentScan { get; set; }

        /// <summary>
        ///     Gets or sets the process item.
        /// </summary>
        /// <value>The process item.</value>
        public ProcessReportItemDelegate ProcessItem { get; set; }

        /// <summary>
        ///     Gets or sets the share point user context.
        /// </summary>
        /// <value>The share point user context.</value>
        public SharePointScanProcessUserContext SharePointUserContext { get; set; }

        /// <summary>
        /// Passed through to ACL building, where it changes how shared-drive imports are mapped.
        /// </summary>
        public bool IsGoogleSharedDrive { get; set; }
    }
}
