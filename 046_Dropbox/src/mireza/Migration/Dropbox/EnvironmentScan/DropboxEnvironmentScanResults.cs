/*
 * Collects scan results, with folder items and listed file entries, plus a flag and cursor string
 * for resuming a listing that has more entries to fetch.
 */
using static mireza.Migration.Dropbox.Models.V2.DropboxListFolder;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    public class DropboxEnvironmentScanResults
    {
        /// <summary>
        /// Both lists start empty rather than null, so entries can be added without a null check.
        /// </summary>
        public DropboxEnvironmentScanResults()
        {
            Folders = new List<DropboxEnvironmentScanFolderItem>();
            Files = new List<ListFolderEntry>();
        }

        public List<DropboxEnvironmentScanFolderItem> Folders { get; set; }
        public List<ListFolderEntry> Files { get; set; }
        public bool HasMore { get; set; }
        public string Cursor { get; set; }
    }
}
