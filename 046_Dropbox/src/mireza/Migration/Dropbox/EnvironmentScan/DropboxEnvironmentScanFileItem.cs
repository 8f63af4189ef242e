using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    /// <summary>
    /// Class DropboxEnvironmentScanFileItem.
    /// </summary>
    public class DropboxEnvironmentScanFileItem
    {
        /// <summary>
        /// Gets or sets the entry.
        /// </summary>
        /// <value>Sets the entry.</value>
        public DropboxListFolder.ListFolderEntry Entry { get; set; }
    }
}
