/*
 * One entry of the orphaned folder map: name, parent link and ownership flag.
 */
namespace mireza.Migration.Google.OrphanedDocuments
{
    public class OrphanedFolderData
    {
        public bool IsAuthenticatedUser { get; set; }

        public string FolderName { get; set; }

        public string ParentId { get; set; }
    }
}
