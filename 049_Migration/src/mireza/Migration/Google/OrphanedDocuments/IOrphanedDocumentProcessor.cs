/*
 * Checks one internal document and, if it is orphaned, processes it using the orphaned-folder
 * structure and the tree folder id map.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Google.OrphanedDocuments
{
  public interface IOrphanedDocumentProcessor
  {
    void CheckAndProcessPossibleOrphanedDocument(InternalDocument document, Dictionary<string, OrphanedFolderData> orphanedFoldersStructure, IDictionary<string, string> treeFolderIds);
  }
}
