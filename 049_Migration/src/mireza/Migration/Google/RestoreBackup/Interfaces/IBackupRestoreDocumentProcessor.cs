using mireza.Migration.Core;
using mireza.Migration.Google.RestoreBackup.Models;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Google.RestoreBackup.Interfaces
{
    /// <summary>
    /// Interface to handler common document processing operation
    /// required to be handled during restoration process such injecting permissions
    /// and handling name duplication.
    /// </summary>
    public interface IBackupRestoreDocumentProcessor
    {
        /// <summary>
        /// loads permissions for folders and injects to root folder.
        /// </summary>
        void SetPermissionsAndFolderNames(IDictionary<string,BackupItemMapping>  foldersMapping, InternalDocument rootFolder);

        /// <summary>
        /// recursively fixes document's permission and folder path.
        /// </summary>
        void FixDocumentPermissions(IDictionary<string, BackupItemMapping> foldersMapping, BackupItemMapping item, string parentId, System.Collections.Generic.HashSet<string> processedIds);

        /// <summary>
        /// Saves document in a given folder while ensuring that the same folder
        /// does not contain another document with the same name.
        /// </summary>
        bool SaveDocument(InternalDocument document, bool allowUpdate);

        /// <summary>
        /// performs final clean up on document
        /// </summary>
        void ProcessDocument(InternalDocument document);

        /// <summary>
        /// handler for saving operation's error
        /// </summary>
        /// <param name="id">file id</param>
        /// <param name="details"> context info </param>
        /// <param name="ex">exception  being raised</param>
        void SaveItemError(string id, string details, Exception ex);
    }
}
