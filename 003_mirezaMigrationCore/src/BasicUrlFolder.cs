/*
 * Holds a folder's name, URL and BasicFolderType.
 */
namespace mireza.Migration.Core
{
    public class BasicUrlFolder
    {
        public BasicUrlFolder()
        {
        }

        private BasicFolderType _folderType;

        /// <summary>
        /// Plain get and set over the backing field, with no checks.
        /// </summary>
        public BasicFolderType FolderType
        {
            get { return _folderType; }
            set
            {
                _folderType = value;
            }
        }

        public string Name { get; set; }
        public string Url { get; set; }
    }
}
