/*
 * Plain record of one principal: its numeric id, title, login name, email, a site-admin flag and a
 * SharePointPrincipalType. Every member is a bare property with no validation, so all strings may
 * be null and Id defaults to 0.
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

        public string Email { get => _email; set => _email = value; }
        public bool IsSiteAdmin { get => _isSiteAdmin; set => _isSiteAdmin = value; }
        public string LoginName { get => _loginName; set => _loginName = value; }
        public SharePointPrincipalType PrincipalType { get => _principalType; set => _principalType = value; }
        public string Title { get => _title; set => _title = value; }
        public int Id { get => _id; set => _id = value; }
    }
}
