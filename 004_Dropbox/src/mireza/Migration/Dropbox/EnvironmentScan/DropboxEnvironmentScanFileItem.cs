using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    // Summary:
    //     This class contains the list of files found, it doesn't hold onto the
    //     content but rather a reference to the meta data of the file
    public class DropboxEnvironmentScanFileItem 
    {
        public DropboxEnvironmentScanFileItem()
        {
                
        }
        public DropboxListFolder.ListFolderEntry Entry { get; set; }
    }
}
