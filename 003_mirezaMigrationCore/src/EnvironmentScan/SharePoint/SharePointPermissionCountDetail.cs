/*
 * Carries one row of SharePoint permission detail on top of the counts inherited from
 * SharePointPermissionCount. It records who an item is shared with (display name and login), in
 * which library, and the principal and role type, all as plain strings. Every property is a
 * get/set over its own field with no checks, so unset values stay null.
 */
namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointPermissionCountDetail: SharePointPermissionCount
    {
        private string _sharedWith;
        private string _sharedWithLogin;
        private string _libraryName;
        private string _principalType;
        private string _roleType;

        public SharePointPermissionCountDetail()
        {
        }

        public string SharedWith
        {
            get { return _sharedWith; }
            set { _sharedWith = value; }
        }

        public string SharedWithLogin
        {
            get { return _sharedWithLogin; }
            set { _sharedWithLogin = value; }
        }

        public string LibraryName
        {
            get { return _libraryName; }
            set { _libraryName = value; }
        }

        public string PrincipalType
        {
            get { return _principalType; }
            set { _principalType = value; }
        }

        public string RoleType
        {
            get { return _roleType; }
            set { _roleType = value; }
        }
    }
}
