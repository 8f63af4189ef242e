/*
 * Contract for a Box reader. It downloads a document byte range through a temp file, reads folder
 * details and listings, collaborations and users, and has a SetUp step. The retry count starts at
 * 0.
 */
using mireza.Migration.Core;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace mireza.Migration.Box.Interface
{
    public interface IBoxServiceReader
    {
        Stream GetBoxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
        BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName);
        BoxFolder GetFolderInformation(string folderId, NameValueCollection parameters = null);
        BoxFolder GetFolderInformationFull(string folderId);
        List<BoxItem> ListFolder(string folderId);
        List<BoxUser> GetUsers(int limit, string filterTerm = null);
        void SetUp();
    }
}
