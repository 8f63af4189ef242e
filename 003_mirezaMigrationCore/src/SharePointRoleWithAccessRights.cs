/*
 * Plain record linking a numeric id and a role name to an access-rights string; it does no parsing
 * or validation of any value.
 */
namespace mireza.Migration.Core
{
    public class SharePointRoleWithAccessRights
    {
        private int _id;
        private string _roleName;
        private string _accessRights;

        public int Id { get => _id; set => _id = value; }
        public string RoleName { get => _roleName; set => _roleName = value; }
        public string AccessRights { get => _accessRights; set => _accessRights = value; }
    }
}
