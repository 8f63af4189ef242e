using PoweredBy.Domain.Attributes;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Gets or sets the drop box export advance settings.
    /// </summary>
    /// <value>
    /// The drop box export advance settings.
    /// </value>
    public class DropBoxExportAdvancedSettings
    {
        /// <summary>
        /// Gets or sets the type of the sharing.
        /// </summary>
        /// <value>
        /// The type of the sharing.
        /// </value>
        [ConfigurationMap("DropboxDocumentSharingType")]
        public DocumentEmailSharingType SharingType { get; set; }

        /// <summary>
        /// Gets or sets the Dropbox maximum results per request.
        /// </summary>
        /// <value>
        /// The Dropbox maximum results per request.
        /// </value>
        [ConfigurationMap("DropboxMaximumResultsPerRequestExport")]
        public int DropboxMaximumResultsPerRequest { get; set; }
    }
}
