using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.DeploymentManifest;
using System.Collections.Generic;
using System.Globalization;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// SharePoint's standard role definitions as a package's Roles.xml lists them, keyed by role id
    /// (the RoleDefId value as text).
    /// </summary>
    public static class RoleDefinitions
    {
        public static readonly IReadOnlyDictionary<string, DeploymentRole> Roles = Build();

        private static Dictionary<string, DeploymentRole> Build()
        {
            var roles = new Dictionary<string, DeploymentRole>();
            void Add(RoleDefId id, string title, string description, string permMask, int order, string type)
            {
                var key = ((int)id).ToString(CultureInfo.InvariantCulture);
                roles[key] = new DeploymentRole { RoleId = key, Title = title, Description = description, PermMask = permMask, Hidden = false, RoleOrder = order.ToString(CultureInfo.InvariantCulture), Type = type };
            }

            Add(RoleDefId.FullControl, "Full Control", "Has full control.", "9223372036854775807", 1, "Administrator");
            Add(RoleDefId.Design, "Design", "Can view, add, update, delete, approve, and customize.", "2147483647", 32, "WebDesigner");
            Add(RoleDefId.Edit, "Edit", "Can add, edit and delete lists; can view, add, update and delete list items and documents.", "1011030767", 48, "Editor");
            Add(RoleDefId.Contribute, "Contribute", "Can view, add, update, and delete list items and documents.", "1011028719", 64, "Contributor");
            Add(RoleDefId.Read, "Read", "Can view pages and list items and download documents.", "138612833", 128, "Reader");
            Add(RoleDefId.LimitedAccess, "Limited Access", "Can view specific lists, document libraries, list items, folders, or documents when given permissions.", "134353985", 160, "Guest");
            Add(RoleDefId.Viewer, "View Only", "Can view pages, list items, and documents.", "138612801", 2147483647, "None");
            return roles;
        }
    }
}
