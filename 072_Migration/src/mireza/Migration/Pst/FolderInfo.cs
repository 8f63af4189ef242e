/*
 * A mutable holder for a folder's name, source name and PstFolderType, with no validation. A new
 * instance has null names and the enum's default value until its properties are set.
 */
namespace mireza.Migration.Pst
{
    public class FolderInfo
    {
        private string name;
        private string sourceName;
        private PstFolderType type;

        public FolderInfo()
        {
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string SourceName
        {
            get
            {
                return sourceName;
            }
            set
            {
                sourceName = value;
            }
        }

        public PstFolderType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
    }
}
