/*
 * Holds a folder's ids and URLs; DecodedUrl is typed object, unlike the string in FileCsom.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    public class FolderCsom
    {
        public System.Guid UniqueId { get; set; }

        public System.Guid ParentFolderUniqueId { get; set; }

        public int Id { get; set; }

        public object DecodedUrl { get; set; }

        public string ServerRelativeUrl { get; set; }
    }
}
