using System.Threading.Tasks;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Browses the folders of a source or destination page by page, for the folder explorer.
    /// </summary>
    public interface IFolderExplorer
    {
        Task<string> GetRootId();

        Task<ListFoldersResult> ListFoldersAsync(string folderId, string subrootId, int pageNumber, int pageSize);
    }
}
