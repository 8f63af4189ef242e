using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    // Summary:
    //     class to help provide PoC results 
    public class DropboxEnvironmentScanResults 
    {
        public DropboxEnvironmentScanResults()
        {
            Folders = new List<DropboxEnvironmentScanFolderItem>();
            Files = new List<DropboxListFolder.ListFolderEntry>();
        }
        public List<DropboxEnvironmentScanFolderItem> Folders { get; set; }

        // Summary:
        //     Returns a detailed information object about the files, rather than just
        //     the path
        public List<DropboxListFolder.ListFolderEntry> Files { get; set; }

        // Summary:
        //     Indicates whether there are more files to retrieve
        public bool HasMore { get; set; }

        public string Cursor { get; set; }
    }
}
