/*
 * Holds four string values as read-write properties, each backed by a private field with no
 * checks, so any value, null included, is stored and returned unchanged.
 */
namespace mireza.Migration.Google
{
    class GoogleDriveAcl
    {
        private string _User;
        private string _Role;
        private string _Scope;
        private string _PermissionId;

        /// <summary>
        /// Leaves all four fields null; the properties must be set after construction.
        /// </summary>
        public GoogleDriveAcl()
        {
            // Default Constructor
        }

        public string User {
            get { return _User; }
            set { _User = value;  }
        }

        public string Role
        {
            get { return _Role; }
            set { _Role = value; }
        }

        public string Scope
        {
            get { return _Scope; }
            set { _Scope = value; }
        }

        public string PermissionId
        {
            get { return _PermissionId; }
            set { _PermissionId = value; }
        }
    }
}
