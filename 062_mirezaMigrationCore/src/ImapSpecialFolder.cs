/*
 * Holds an attribute string and an ImapSpecialFolderType as two plain read/write properties, with
 * no validation and no defaults beyond the type defaults.
 */
namespace mireza.Migration.Core
{
    public class ImapSpecialFolder
    {
        private string _Attribute;
        private ImapSpecialFolderType _FolderType;

        public string Attribute
        {
            get { return this._Attribute; }
            set { this._Attribute = value; }
        }

        public ImapSpecialFolderType FolderType
        {
            get { return this._FolderType; }
            set { this._FolderType = value; }
        }
    }
}
