/*
 * Interface for turning migrated documents into SharePoint folder and attachment paths. Initialise
 * supplies the folder map and list id. ShouldCreateFailedTruncateFolder, with
 * GetFailedTruncateFolder, covers folders whose paths cannot be made to fit.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface ISharePointPathManager : IDisposable
    {
        bool ShouldCreateFailedTruncateFolder { get; set; }
        SharePointPathManagerEmailAttachmentOutput GetEmailPath(InternalDocument document);
        List<InternalDocument> GetFailedTruncateFolder(UserConfiguration userConfiguration);
        SharePointPathManagerFolderOutput GetFolderPath(InternalDocument document);
        void Initialise(Dictionary<string, InternalDocument> folderMap, Guid listUniqueId);
        bool TryGetFolderFileByOriginalLocation(InternalDocument document, out InternalSharePointItemImport item);
    }
}
