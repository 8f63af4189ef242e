/*
 * Extends the base folder-explorer request with the folder and subroot to list, plus the page
 * number and page size.
 */
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.Models
{
    public class ListFoldersRequest : BaseFolderExplorerRequest
    {
        public string FolderId { get; set; }
        public string SubrootId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
