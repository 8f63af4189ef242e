/*
 * Plain holder for a folder's type, display name and URL. The properties are read and written
 * directly with no checks, and the parameterless constructor leaves all three unset.
 */
namespace mireza.Migration.Core
{
    public class BasicUrlFolder
    {
        private BasicFolderType _folderType;

        private string _name;
        private string _url;

        public BasicUrlFolder()
        {
        }

        public BasicFolderType FolderType
        {
            get { return _folderType; }
            set { _folderType = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
