using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.OrphanedDocuments
{
    /// <summary>
    /// Moves an orphaned document under the orphaned-documents folder, keeping the part of its
    /// folder chain that the import user owns.
    /// </summary>
    public partial class OrphanedDocumentProcessor
    {
        /// <summary>Name of the orphaned-documents folder: the configured one, else the default.</summary>
        private string OrphanedFolderName => string.IsNullOrEmpty(_configuration.OrphanedItemsFolder)
            ? DocumentOrphanedUtils.ORPHANED_FOLDER_NAME
            : _configuration.OrphanedItemsFolder;

        private string TopLevelFolderId => GetTopLevelFolderId();

        /// <summary>
        /// Creates the orphaned folder when needed, then points the document at it: its parent is
        /// the nearest orphaned folder the import user created (else the orphaned root), and its
        /// folder path is that chain below the orphaned (and top-level) folder. A folder that is
        /// itself in the orphaned structure starts the chain at its own parent.
        /// </summary>
        private void ProcessOrphanedDocument(InternalDocument document, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure)
        {
            EnsureOrphanedFolderIdCreatePhysicalFolder();

            bool startInOrphaned = document.IsFolder
                && orphanedFoldersStructure.ContainsKey(document.OriginalLocation ?? string.Empty);
            string orphanedFolderId = startInOrphaned
                ? document.OriginalLocation
                : document.ParentFolders?.FirstOrDefault(orphanedFoldersStructure.ContainsKey) ?? string.Empty;
            string parentSourceId = startInOrphaned
                ? orphanedFoldersStructure[orphanedFolderId].ParentId
                : orphanedFolderId;

            document.ParentFolders = new List<string> { GetParentOrphanedFolderId(parentSourceId, orphanedFoldersStructure) };
            document.FolderNames = new List<string> { BuildOrphanedFolderName(startInOrphaned, orphanedFolderId, orphanedFoldersStructure) };

            _log.Trace("Orphaned document {0} placed in {1}", document.Id, document.FolderNames[0]);
        }
    }
}
