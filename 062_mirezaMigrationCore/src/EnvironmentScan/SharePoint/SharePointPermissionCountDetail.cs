/*
 * Adds who an entry is shared with, the library, the principal type and the role to the permission
 * counts. These strings stay out of GetTotalCount.
 */
namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointPermissionCountDetail : SharePointPermissionCount
    {
        public SharePointPermissionCountDetail() { }

        public string SharedWith { get; set; }

        public string SharedWithLogin { get; set; }

        public string LibraryName { get; set; }

        public string PrincipalType { get; set; }

        public string RoleType { get; set; }
    }
}
