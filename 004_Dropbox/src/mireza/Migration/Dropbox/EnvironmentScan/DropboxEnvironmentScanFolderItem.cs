using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    // Summary:
    //     This class holds the folder entry and its folder metadata
    public class DropboxEnvironmentScanFolderItem
    {
        public DropboxEnvironmentScanFolderItem()
        {
                
        }
        public DropboxListFolder.ListFolderEntry Entry { get; set; }
        public DropboxFolderMetadata Metadata { get; set; }
    }
}
