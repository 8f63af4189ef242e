using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    /// <summary>
    /// Class DropboxEnvironmentScanFolderItem.
    /// </summary>
    public class DropboxEnvironmentScanFolderItem
    {
        /// <summary>
        /// Gets or sets the entry.
        /// </summary>
        /// <value>Sets the entry.</value>
        public DropboxListFolder.ListFolderEntry Entry { get; set; }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>Sets the metadata.</value>
        public DropboxFolderMetadata Metadata { get; set; }
    }
}
