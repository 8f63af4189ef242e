using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// The user profile of a OneDrive owner as read through the SharePoint people manager.
    /// </summary>
    public class PersonPropertiesCsom
    {
        public string AccountName { get; set; }

        public string DisplayName { get; set; }

        public string PersonalUrl { get; set; }

        public IDictionary<string, string> UserProfileProperties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The details of a site (web) that the migration reads.
    /// </summary>
    public class WebCsom
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// A user of a site with the groups and access it has there.
    /// </summary>
    public class UserCsom
    {
        public int UserId { get; set; }

        /// <summary>
        /// The fields of the user's item in the site's user information list (IsHiddenInUI, Name,
        /// IsSiteAdmin ...).
        /// </summary>
        public Dictionary<string, object> FieldValues { get; set; } = new Dictionary<string, object>();

        public string LoginName { get; set; }

        public string Alias { get; set; }

        public string Email { get; set; }

        public string JobTitle { get; set; }

        public string Title { get; set; }

        public string SiteAccess { get; set; }

        public string PrincipalType { get; set; }

        public string[] Groups { get; set; } = new string[0];
    }

    /// <summary>
    /// The containers that SharePoint provisions for a migration job.
    /// </summary>
    public class ProvisionedMigrationContainersInfoCsom
    {
        public string DataContainerUri { get; set; }

        public string MetadataContainerUri { get; set; }

        public byte[] EncryptionKey { get; set; }
    }

    /// <summary>
    /// The outcome of sharing or unsharing an object.
    /// </summary>
    public class SharingResultCsom
    {
        public string StatusCode { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The sharing settings and role assignments reported for one item.
    /// </summary>
    public class ItemReportOptions
    {
        public ObjectSharingSettings ObjectSharingSettings { get; set; }

        public List<SharePointRoleAssignment> RoleAssignments { get; set; } = new List<SharePointRoleAssignment>();

        public bool HasUniqueRoleAssignments { get; set; }
    }
}
