/*
 * A mutable pair of folder name and folder class. The constructor stores both as given without
 * null checks, and either can be replaced later.
 */
namespace mireza.Migration.Pst
{
    public class PstFolder
    {
        private string name;
        private string sourceClass;

        public PstFolder(string folderName, string folderClass)
        {
            Name = folderName;
            Class = folderClass;
        }

        public string Name
        {
            get { return name; }
         set { name = value; }
        }

        public string Class
        {
            get
            {
                return sourceClass;
            }
         set { sourceClass = value; }
        }
    }
}
