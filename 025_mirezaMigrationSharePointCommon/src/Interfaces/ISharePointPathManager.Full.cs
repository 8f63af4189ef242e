using mireza.Migration.Core;
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    /// <summary>
    /// Builds target folder, file and attachment paths inside one library; Initialise sets the
    /// folder map and list before paths are requested.
    /// </summary>
    public interface ISharePointPathManager : IDisposable
    {
        /// <summary>
        /// a Flag that determines if failed items that are truncated should be stored in a folder
        /// </summary>
        bool ShouldCreateFailedTruncateFolder { get; set; }

        SharePointPathManagerFolderOutput GetFolderPath(InternalDocument document);
        /// <summary>
        /// Folder map keys are the keys used to find a document's parent folders; a key may appear
        /// only once.
        /// </summary>
        void Initialise(Dictionary<string, InternalDocument> folderMap, Guid listUniqueId);

        /// <summary>
        /// With isRetry set, the path is built for a second attempt at the same document.
        /// </summary>
        SharePointPathManagerFileOutput GetFilePath(InternalDocument document, UserConfiguration userConfiguration, bool isRetry = false);
        bool TryGetFolderFileByOriginalLocation(InternalDocument document, out InternalSharePointItemImport item);
        void Clear();

        /// <summary>
        /// Clear resets cached state for reuse, while Dispose releases it for good.
        /// </summary>
        void Dispose();

        SharePointPathManagerEmailAttachmentOutput GetEmailPath(InternalDocument document);

        /// <summary>
        ///  Gets a list of failed truncated items
        /// </summary>
        List<InternalDocument> GetFailedTruncateFolder(UserConfiguration userConfiguration);
    }
}
