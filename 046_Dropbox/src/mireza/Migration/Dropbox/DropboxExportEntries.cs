/*
 * Groups what one folder export step produces: the folder path, the entries listed from it, its
 * depth, and flags for continuing the export and for an alternate root. The constructor sets all
 * five values through the properties, and every property stays writable afterwards.
 */
using static mireza.Migration.Dropbox.Models.V2.DropboxListFolder;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    public class DropboxExportEntries
    {
        private bool _hasAlternateRoot;
        private bool _continueExport;
        private int _folderDepth;
        private List<ListFolderEntry> _exportedItems;
        private string _folderPath;

        public DropboxExportEntries(string folderPath, List<ListFolderEntry> exportedItems, int folderDepth, bool continueExport, bool hasAlternateRoot)
        {
            FolderPath = folderPath;
            // Stores the caller's list reference as given, so later changes made to that list
            // through either side are seen by both.
            ExportedItems = exportedItems;
            FolderDepth = folderDepth;
            ContinueExport = continueExport;
            HasAlternateRoot = hasAlternateRoot;
        }

        public bool HasAlternateRoot { get => _hasAlternateRoot; set => _hasAlternateRoot = value; }
        public bool ContinueExport { get => _continueExport; set => _continueExport = value; }
        public int FolderDepth { get => _folderDepth; set => _folderDepth = value; }
        public List<ListFolderEntry> ExportedItems { get => _exportedItems; set => _exportedItems = value; }
        public string FolderPath { get => _folderPath; set => _folderPath = value; }
    }
}
