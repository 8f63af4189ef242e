using mireza.Migration.Core;
using System.Collections.Generic;

/// <summary>
/// The destination folders of a document: each folder path is found or created in Drive.
/// </summary>
internal sealed partial class DriveFileImporter
{
    /// <summary>
    /// Finds or creates every folder path of <paramref name="folderPaths"/> ('/'-separated) and
    /// returns the ids of their deepest folders, in order. With no path, or none that yields a
    /// folder, the document goes to the default folder. The caller holds the instance folder lock;
    /// CheckAndCreateDocFolder takes the global per-path lock. <paramref name="overrideOriginalLocation"/>
    /// is the caller's useInternalLock and changes nothing here.
    /// </summary>
    private List<string> CheckAndCreateDriveFolderPath(
        InternalDocument internalDocument,
        List<string> folderPaths,
        string importAccount,
        bool overrideOriginalLocation)
    {
        var folderIds = new List<string>();
        if (folderPaths != null)
        {
            foreach (var path in folderPaths)
            {
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                var folderId = this.CheckAndCreateDocFolder(path, internalDocument, importAccount);
                if (!string.IsNullOrEmpty(folderId) && !folderIds.Contains(folderId))
                {
                    folderIds.Add(folderId);
                }
            }
        }

        if (folderIds.Count == 0)
        {
            folderIds.Add(this.DefaultFolderName);
        }

        return folderIds;
    }
}
