/*
 * Declares the read-side operations against Box: setup, ranged stream reads for a document, folder
 * metadata and listings, user lookup, and collaboration lookup for an item.
 */
using System.Collections.Generic;
using mireza.Migration.Box.Models;
using mireza.Migration.Core;

namespace mireza.Migration.Box.Interface
{
    public interface IBoxServiceReader
    {
        #region Sevice specific implementations

        void SetUp();

        /// <summary>
        /// from and to bound the part of the document requested, tempFile names a temporary file,
        /// and retryCount defaults to 0.
        /// </summary>
        System.IO.Stream GetBoxStream(Core.InternalDocument document, long from, long to, string tempFile,
                                      int retryCount = 0);

        BoxFolder GetFolderInformation(string folderId, System.Collections.Specialized.NameValueCollection parameters = null);

        BoxFolder GetFolderInformationFull(string folderId);

        List<BoxItem> ListFolder(string folderId);

        List<BoxUser> GetUsers(int limit, string filterTerm = null);

        BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName);

        #endregion
    }
}
