/*
 * Contract for listing a Box folder tree with a per-item callback, reading collaborations, and
 * fetching favorites, groups and users. Each listing is capped by a limit count.
 */
using mireza.Migration.Core;
using mireza.Migration.Box.Models;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace mireza.Migration.Box.Interface
{
    public interface IBoxServiceBase
    {
        List<BoxItem> GetAllFilesFolders(string parentFolderId, NameValueCollection parameters, string parentFolderName, int limit, BoxUserExporter.ProcessBoxItemDelegate processItem);
        BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName);
        List<BoxItem> GetFavorites(int limit);
        List<BoxGroup> GetGroups(int limit);
        List<BoxUser> GetUsers(int limit, string filterTerm = null);
    }
}
