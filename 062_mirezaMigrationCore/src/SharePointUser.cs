/*
 * Plain record for a SharePoint principal: email, login name, display title, numeric id, principal
 * type and a site-admin flag. The properties only read and write their fields, so Id is 0,
 * IsSiteAdmin is false and the strings are null until set. SharePointRoleAssignment uses it as its
 * member type, and SharePointSiteDetail uses it for its user list.
 */
namespace mireza.Migration.Core
{
    public class SharePointUser
    {
        private string _email;
        private bool _isSiteAdmin;
        private string _loginName;
        private SharePointPrincipalType _principalType;
        private string _title;
        private int _id;

        public SharePointUser()
        {
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public bool IsSiteAdmin
        {
            get { return _isSiteAdmin; }
            set { _isSiteAdmin = value; }
        }
        public string LoginName
        {
            get { return _loginName; }
            set { _loginName = value; }
        }
        public SharePointPrincipalType PrincipalType
        {
            get { return _principalType; }
            set { _principalType = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }        
    }
}
