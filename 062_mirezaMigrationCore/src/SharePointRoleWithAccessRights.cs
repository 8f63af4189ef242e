/*
 * Plain record naming a SharePoint role by id and name, together with its access rights held as a
 * free-form string. The setters store values without checks.
 */
namespace mireza.Migration.Core
{
    public class SharePointRoleWithAccessRights
    {
        private int _id;
        private string _roleName;
        private string _accessRights;

        public SharePointRoleWithAccessRights()
        {
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string RoleName
        {
            get { return _roleName; }
            set { _roleName = value; }
        }

        public string AccessRights
        {
            get { return _accessRights; }
            set { _accessRights = value; }
        }
        
    }
}
